/*
 * Tests the smaller parts of the program: the version check against a web server, the music
 * manager's fades, volume and mute, the background colour cycler, the stats panel, the warning
 * panel and the server's round clock. The cycler's private colours array is read and set by
 * reflection. Several tests start their own server and point the scene at it before reloading
 * Login.
 */
using System;
using System.IO;
using System.Reflection;
using Sfs2X;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PartsTests : GameTest
{
    [Theory]
    [InlineData("0.4", "New version found!")]
    [InlineData("0.33", "Version is up-to-date.")]
    [InlineData("soon", "Failed to parse version numbers.")]
    [InlineData(null, "Failed to fetch version: ")]
    public void TheVersionCheckComparesThePublishedVersionWithTheStoredOne(string published, string logged)
    {
        Until(() => Log.Contains("Version is up-to-date.")); // the first scene's check, against the test's server
        // The null case starts no web server, so the fetch goes to a free port and fails.
        using var web = published == null ? null : NewServer(published);
        Environment.SetEnvironmentVariable("WEB_ROOT", $"http://127.0.0.1:{web?.WebPort ?? FreePort()}");
        // Deletes the log so the wait below cannot match a line from the first scene's check.
        File.Delete(UnityEngine.Debug.LogFile);
        Load("Login");
        Until(() => Log.Contains(logged));
        Assert.Equal(published == "0.4", Shown("updateText"));
        // Only the 0.4 case shows the update text and stores the published version under
        // AppVersion; every other case leaves it empty.
        Assert.Equal(published == "0.4" ? "0.4" : "", PlayerPrefs.GetString("AppVersion"));
    }

    [Fact]
    public void MusicFadesInOnceAndCrossfadesToTheNextTrack()
    {
        var music = Find<MusicManager>();
        Run("click PlayMusic");
        var first = music.audioSource.clip;
        Player.Frames(0.2);
        // After 0.2 seconds the fade-in has begun but is far from full.
        Assert.InRange(music.audioSource.volume, 0.001f, 0.2f);
        Run("click PlayMusic");
        // A second PlayMusic does not restart the fade from zero; full volume is 0.25.
        Assert.NotEqual(0f, music.audioSource.volume);
        Until(() => music.audioSource.volume == 0.25f);

        Run("click CrossfadeToNextTrack");
        Until(() => music.audioSource.clip != first && music.audioSource.volume == 0.25f);
    }

    [Fact]
    public void TheVolumeAndMuteAreSavedAndReadBackAtTheNextStart()
    {
        Find<MusicManager>().volumeSlider.value = 0.7f;
        // Setting the slider changes the source's volume at once.
        Assert.Equal(0.7f, Find<MusicManager>().audioSource.volume);
        Run("click SetVolume 0.5");
        Load("Login");
        // Reloading the scene reads the saved 0.5 back into both the slider and the source.
        Assert.Equal(0.5f, Find<MusicManager>().volumeSlider.value);
        Assert.Equal(0.5f, Find<MusicManager>().audioSource.volume);

        Run("click ToggleMute true");
        Run("click PlayMusic");
        Engine.Frame(2f);
        Engine.Frame(2f);
        // While muted, the volume stays at zero through the fade-in, a crossfade and a reload.
        Assert.Equal(0f, Find<MusicManager>().audioSource.volume);
        Run("click CrossfadeToNextTrack");
        for (int i = 0; i < 4; i++) Engine.Frame(2f);
        Assert.Equal(0f, Find<MusicManager>().audioSource.volume);
        Load("Login");
        Assert.Equal(0f, Find<MusicManager>().audioSource.volume);
        Run("click SetVolume 0");
        // Setting the volume to zero while muted keeps the mute flag saved as 1.
        Assert.Equal(1, PlayerPrefs.GetInt("IsMuted"));
    }

    [Fact]
    public void TheBackgroundMovesThroughItsColoursInOrderAndWraps()
    {
        var colors = (Color[])typeof(BackgroundColorCycler).GetField("colors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Find<BackgroundColorCycler>());
        var image = Find<Image>();
        // Seven steps go past the end of the array whenever it holds fewer than eight colours, and
        // i modulo the length checks the wrap back to the first one.
        for (int i = 1; i <= 7; i++)
        {
            Engine.Frame(0.5f); // at speed 2, each blend ends within one such frame
            Assert.Equal(colors[i % colors.Length], image.color);
        }
    }

    [Fact]
    public void WithFewerThanTwoColoursTheBackgroundDoesNotStart()
    {
        var cycler = new GameObject("background").AddComponent<BackgroundColorCycler>();
        // The single colour is set before any frame runs, so the start-up check sees the
        // one-element array and logs its error.
        typeof(BackgroundColorCycler).GetField("colors", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cycler, new Color[1]);
        Player.Frames(0);
        Assert.Contains("Error: Please assign at least 2 colors for the effect to work.", Log);
    }

    [Fact]
    public void TheStatsShowInTheirTextsAndASecondStatsPanelDestroysItself()
    {
        var stats = PlayerStatsUI.Instance;
        stats.UpdateStats(5, 7, 9, "gold", "hal");
        Assert.Equal(new[] { "Loonies: 5", "Points: 7", "Coins: 9", "Welcome hal (gold) Coins: 9", "Welcome hal)\nPoints: 7\nCoins: 9" },
            new[] { Text("looniesText"), Text("pointsText"), Text("coinsText"), Text("specialText"), Text("welcomeText") });
        // Without a name, the special text shows only the status.
        stats.UpdateStats(1, 2, 3, "silver");
        Assert.Equal("Special: silver", Text("specialText"));

        var second = new GameObject("more stats").AddComponent<PlayerStatsUI>();
        // The extra panel destroys itself; Unity's overloaded equality makes a destroyed object
        // compare equal to null.
        Assert.True(second == null);
        Assert.Same(stats, PlayerStatsUI.Instance);
    }

    [Fact]
    public void TheWarningPanelShowsItsTextAndHides()
    {
        Run("click Show Careful!");
        Assert.Equal("Careful!", Text("warningText"));
        Run("click Hide");
        Assert.False(Shown("WarningPanel"));
    }

    [Fact]
    public void TheServersClockCountsDownThenStartsANewRoundWithNewLetters()
    {
        using var server = NewServer("0.33", 0.5);
        // The scene must use the new server's port before Login loads, so the login below joins
        // that server's room.
        Scenes.GamePort = server.GamePort;
        Load("Login");
        LoginAs("alice");
        var room = GlobalManager.Instance.GetSfsClient().LastJoinedRoom;
        string letters = room.GetVariable("rage").GetStringValue();
        Assert.Matches("^[A-Z]{4}$", letters);
        // A new player's points start at 0, stored as a string.
        Assert.Equal("0", room.GetVariable("PNTZ_alice").GetStringValue());
        Until(() => room.GetVariable("TheClock").GetIntValue() < 90);
        server.Command("set TheClock 1");
        // Setting the clock to 1 makes it reach 0; at 90 a new round has begun with different
        // letters.
        Until(() => room.GetVariable("TheClock").GetIntValue() == 0);
        Until(() => room.GetVariable("TheClock").GetIntValue() == 90);
        Assert.NotEqual(letters, room.GetVariable("rage").GetStringValue());
    }
}
