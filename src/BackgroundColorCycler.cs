/*
 * Fades a UI Image through the serialized colors in an endless loop. Start falls back to this
 * object's Image, then runs a coroutine that blends each color into the next and wraps to the
 * first after the last.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundColorCycler : MonoBehaviour
{
    [SerializeField] private Image backgroundImage;
    [SerializeField] private Color[] colors = new Color[6];
    [SerializeField] private float transitionSpeed = 2.0f;

    private int currentIndex = 0;
    private int nextIndex = 1;

    void Start()
    {
        if (backgroundImage == null)
        {
            backgroundImage = GetComponent<Image>();
        }

        if (colors.Length < 2)
        {
            Debug.LogError("Please assign at least 2 colors for the effect to work.");
            return;
        }

        // Start the coroutine for color transitions
        StartCoroutine(CycleColors());
    }

    private System.Collections.IEnumerator CycleColors()
    {
        while (true)
        {
            float t = 0;

            Color startColor = colors[currentIndex];
            Color endColor = colors[nextIndex];

            while (t < 1.0f)
            {
                // With transitionSpeed 2, a fade takes about 0.5 seconds; an overshoot of t past 1
                // is clamped by Color.Lerp.
                t += Time.deltaTime * transitionSpeed;
                backgroundImage.color = Color.Lerp(startColor, endColor, t);
                yield return null;
            }

            // Update the indexes for the next transition
            currentIndex = nextIndex;
            // With 6 colors, nextIndex goes 5 to 0, so the cycle loops.
            nextIndex = (nextIndex + 1) % colors.Length;
        }
    }
}
