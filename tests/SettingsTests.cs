/*
 * Drives the audio tab through the host's commands to check where the plug-in's sound slider and
 * level-up checkbox sit, how they change a playing song, that OK saves them for the next start and
 * Back restores them, how the master volume applies, and the warning given for a tab without its
 * sfx slider.
 */
using System.IO;
using System.Linq;
using SeaShanty4Heim;
using UnityEngine;
using Valheim;
using Xunit;

public class SettingsTests : GameTest
{
    [Fact]
    public void InitializeAddsTheSliderAndCheckboxRowsAfterTheMusicRowOnce()
    {
        string[] rows =
        {
            "Music volume 100% [1.00]",
            "Shanty4Heim Sound 60% [0.60]",
            "Shanty4Heim Level-up Sound [x]",
            "Sfx volume 100% [1.00]",
            "Continuous music [ ]",
        };
        // The first open also prints log lines starting with "[", so they are filtered out; the
        // second open prints the same rows and nothing else, so the rows are added only once.
        Assert.Equal(rows, Run("settings").Where(line => !line.StartsWith("[")));
        Assert.Equal(rows, Run("settings"));
    }

    [Fact]
    public void MovingTheSliderChangesTheVolumeOfAPlayingSong()
    {
        Run("join Ann", "board Ann", "emote Ann dance", "frames 1", "settings", "slider 0.25");
        Assert.Equal(new[] { "Ann: SeaShanty2, looped, volume 0.25, at 0.03s" }, Run("frames 1"));
    }

    [Fact]
    public void OkSavesBothSettingsToTheConfigFileForTheNextStart()
    {
        Run("settings", "slider 0.3", "checkbox off", "ok");
        string saved = File.ReadAllText("BepInEx/config/com.zentetix.seashanty4heim.cfg");
        Assert.Contains("Volume = 0.3", saved);
        Assert.Contains("LevelUpSound = False", saved);
        Restart();
        string[] rows = Run("settings");
        Assert.Contains("Shanty4Heim Sound 30% [0.30]", rows);
        Assert.Contains("Shanty4Heim Level-up Sound [ ]", rows);
    }

    [Fact]
    public void BackRestoresTheSavedSettings()
    {
        Run("settings", "slider 0.1", "checkbox off", "back");
        // Back puts the live values back to the saved 0.6 and on.
        Assert.Equal(0.6f, ShantyVolume.Live);
        Assert.True(ShantyVolume.LevelUpLive);
    }

    [Fact]
    public void TheMasterVolumeScalesPlayback()
    {
        Run("join Ann", "board Ann", "emote Ann dance", "settings", "master 0.5");
        // The default 0.60 times the master 0.5 gives 0.30.
        Assert.Equal(new[] { "Ann: SeaShanty2, looped, volume 0.30, at 0.02s" }, Run("frames 1"));
    }

    [Fact]
    public void AScreenWithoutItsSfxSliderIsLeftAloneWithAWarning()
    {
        game.Screen = new GameObject("Settings").AddComponent<SettingsGui.AudioSettings>();
        // Destroy takes the Sfx volume row off the tab at once.
        Object.Destroy(game.Screen.transform.Find("Sfx volume").gameObject);
        Assert.Equal(new[]
            {
                "[Warning:SeaShanty4Heim] Audio settings sliders not found; leaving the settings tab alone.",
                "Music volume 100% [1.00]",
                "Continuous music [ ]",
            },
            Run("settings"));
    }
}
