/*
 * Checks that a skill-up plays the jingle at the slider's 0.60 only for the first joiner, who is
 * the local player, and not after the checkbox is turned off.
 */
using Xunit;

public class LevelUpTests : GameTest
{
    [Fact]
    public void OnlyTheLocalPlayersSkillUpsPlayTheJingleWhileItIsOn()
    {
        Run("join Ann", "join Bo");
        Assert.Equal(new[] { "no jingle" }, Run("levelup Bo"));
        Assert.Equal(new[] { "jingle plays at volume 0.60" }, Run("levelup Ann"));
        Run("frames 60", "settings", "checkbox off");
        Assert.Equal(new[] { "no jingle" }, Run("levelup Ann"));
    }
}
