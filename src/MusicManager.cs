using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MusicManager : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip[] musicTracks;
    public Slider volumeSlider; // Link a slider in the Options Panel
    
    private int currentTrackIndex = -1;
    private float currentVolume = 0.25f; // Default volume
    private bool isMuted = false;
    private bool isPlaying = false; // Track if the music is playing
    private float HeardVolume => isMuted ? 0f : currentVolume; // what the source plays at: nothing while muted


    void Start()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }

        // Load saved volume and mute state
        currentVolume = PlayerPrefs.HasKey("MusicVolume") ? PlayerPrefs.GetFloat("MusicVolume") : 0.25f;
        // When no key exists the default is 0, so the music starts unmuted.
        isMuted = PlayerPrefs.GetInt("IsMuted", 0) == 1;
        
        ApplyVolume();

        // Ensure the slider is connected
        if (volumeSlider != null)
        {
            // The listener is added after ApplyVolume has already set the slider, so this sync
            // does not call SetVolume. A value of 0 there would otherwise mark the music muted.
            volumeSlider.onValueChanged.AddListener(SetVolume);
            volumeSlider.value = currentVolume;
        }
    }

    // **Play music only if it's not already playing**
    public void PlayMusic()
    {
        // isPlaying is never reset in this class, so PlayMusic starts a fade only once per
        // instance.
        if (!isPlaying && musicTracks.Length > 0)
        {
            isPlaying = true; // Mark as playing

            // If first time playing, set a random track
            if (currentTrackIndex == -1)
            {
                currentTrackIndex = UnityEngine.Random.Range(0, musicTracks.Length);
            }

            StartCoroutine(FadeInMusic(musicTracks[currentTrackIndex]));
        }
    }

    IEnumerator FadeInMusic(AudioClip track)
    {
        audioSource.clip = track;
        audioSource.volume = 0f;
        audioSource.Play();

        float fadeDuration = 1.5f;
        float elapsedTime = 0f;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // HeardVolume is read every frame, so muting mid-fade drives the volume toward 0. At
            // 0.75 s with volume 0.25 it plays at 0.125.
            audioSource.volume = Mathf.Lerp(0f, HeardVolume, elapsedTime / fadeDuration);
            yield return null;
        }

        audioSource.volume = HeardVolume;
    }

    public void CrossfadeToNextTrack()
    {
        if (musicTracks.Length > 0)
        {
            // The first call moves from -1 to 0. With 3 tracks the index cycles 0, 1, 2, 0.
            currentTrackIndex = (currentTrackIndex + 1) % musicTracks.Length;
            StartCoroutine(CrossfadeMusic(musicTracks[currentTrackIndex]));
        }
    }

    IEnumerator CrossfadeMusic(AudioClip newTrack)
    {
        float fadeDuration = 1.5f;
        float elapsedTime = 0f;
        float startVolume = audioSource.volume;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, elapsedTime / fadeDuration);
            yield return null;
        }

        audioSource.clip = newTrack;
        audioSource.Play();

        elapsedTime = 0f;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(0f, HeardVolume, elapsedTime / fadeDuration);
            yield return null;
        }

        audioSource.volume = HeardVolume;
    }

    // **Public mute toggle function for UI**
    public void ToggleMute(bool mute)
    {
        isMuted = mute;
        ApplyVolume();
    }

    // **Public volume setter for UI Slider**
    public void SetVolume(float volume)
    {
        currentVolume = Mathf.Clamp(volume, 0f, 1f);
        // A slider value of 0 mutes, and any nonzero value unmutes.
        isMuted = (currentVolume == 0); // Mute if volume is 0
        ApplyVolume();
    }

    // **Apply volume & save preferences**
    void ApplyVolume()
    {
        audioSource.volume = HeardVolume;
        // Saves currentVolume, not HeardVolume, so unmuting restores the previous level. Each call
        // writes the prefs to disk.
        PlayerPrefs.SetFloat("MusicVolume", currentVolume);
        PlayerPrefs.SetInt("IsMuted", isMuted ? 1 : 0);
        PlayerPrefs.Save();

        if (volumeSlider != null)
        {
            // The Slider skips its callback when the value is unchanged, so the SetVolume →
            // ApplyVolume path does not recurse.
            volumeSlider.value = currentVolume;
        }
    }
}
