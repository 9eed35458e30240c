/*
 * Checks which song each dancing player hears, as "name: clip, looped or once, volume, position"
 * lines, or "silent". Each Run call carries on from the game state left by earlier calls in the
 * same test, and each frame adds about 1/60 s. The tests cover the shanty aboard, name-matched
 * songs ashore, a one-shot roar and stopping an emote.
 */
using UnityEngine;
using Xunit;

public class SongTests : GameTest
{
    [Fact]
    public void DanceAboardPlaysTheShantyUnderThePlayerAndALaterDancerJoinsInStep()
    {
        // Thirty frames is 30/60 = 0.50 s into the looped shanty.
        Assert.Equal(new[] { "Ann: SeaShanty2, looped, volume 0.60, at 0.50s" },
            Run("join Ann", "board Ann", "emote Ann dance", "frames 30"));
        // Bo starts one frame after Ann, yet both report 0.52 s, so a later dancer joins at the
        // position already playing.
        Assert.Equal(new[] { "Ann: SeaShanty2, looped, volume 0.60, at 0.52s", "Bo: SeaShanty2, looped, volume 0.60, at 0.52s" },
            Run("join Bo", "board Bo", "emote Bo dance", "frames 1"));
        Player ann = Player.GetAllPlayers()[0];
        AudioSource source = ann.GetComponentInChildren<AudioSource>(true);
        // The source is parented directly to the player, and a spatialBlend of 1 makes it fully
        // 3D.
        Assert.Same(ann.transform, source.transform.parent);
        Assert.Equal(1f, source.spatialBlend);
    }

    [Fact]
    public void DanceAshorePlaysOnlyTheSongsOfPlayersNamedAsAWholeWord()
    {
        // "gunnar the bold" gets Gunnar's song despite the case difference, while "Gunnarsson"
        // stays silent because Gunnar is only part of a longer word.
        Assert.Equal(new[]
            {
                "gunnar the bold: Gunnar, looped, volume 0.60, at 0.02s",
                "Gunnarsson: silent",
                "Mira Kestrel: Mira Kestrel, looped, volume 0.60, at 0.02s",
            },
            Run("join gunnar the bold", "join Gunnarsson", "join Mira Kestrel",
                "emote gunnar the bold dance", "emote Gunnarsson dance", "emote Mira Kestrel dance", "frames 1"));
    }

    [Fact]
    public void HeadbangPlaysHalvardsSongOnlyAboard()
    {
        Assert.Equal(new[] { "Halvard Ironside: silent" },
            Run("join Halvard Ironside", "emote Halvard Ironside headbang", "frames 1"));
        // Once aboard, the song starts from the beginning, reaching 0.02 s after one frame.
        Assert.Equal(new[] { "Halvard Ironside: Halvard, looped, volume 0.60, at 0.02s" },
            Run("board Halvard Ironside", "frames 1"));
    }

    [Fact]
    public void RoarPlaysOnceForAShowerHandleAndOutlivesItsEmote()
    {
        Run("join Shower Sam", "join Mr SHOWER-handle", "emote Shower Sam roar", "emote Mr SHOWER-handle roar", "frames 1",
            "stop Mr SHOWER-handle");
        // The roar plays once and keeps going after its emote stops: 31 frames, about 0.52 s.
        // "Shower" alone does not match.
        Assert.Equal(new[] { "Shower Sam: silent", "Mr SHOWER-handle: ShowerHandle, once, volume 0.60, at 0.52s" },
            Run("frames 30"));
        Assert.Equal(new[] { "Shower Sam: silent", "Mr SHOWER-handle: silent" }, Run("frames 30"));
        // After the roar ends, its AudioSource is gone from the player.
        Assert.Null(Player.GetAllPlayers()[1].GetComponentInChildren<AudioSource>(true));
    }

    [Fact]
    public void StoppingTheEmoteEndsTheSongOnTheNextFrame()
    {
        Run("join Ann", "board Ann", "emote Ann dance", "frames 1", "stop Ann");
        // Stopping the emote makes the player silent after a single frame.
        Assert.Equal(new[] { "Ann: silent" }, Run("frames 1"));
    }
}
