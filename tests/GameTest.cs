using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using SeaShanty4Heim;
using Xunit;

// The plug-in, the engine and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the plug-in through the example's host, in a working directory of its own and
// with the console captured, and ends that game again.
public abstract class GameTest : IDisposable
{
    private readonly StringWriter console = new StringWriter();
    protected Game game;

    protected GameTest()
    {
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        PlatformPrefs.SetFloat("MasterVolume", 1f);
        Console.SetOut(console);
        game = new Game();
    }

    // The lines that the commands print.
    protected string[] Run(params string[] commands)
    {
        console.GetStringBuilder().Clear();
        foreach (string command in commands)
        {
            game.Command(command);
        }
        return console.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    // A new start of the game and the plug-in.
    protected void Restart()
    {
        Dispose();
        game = new Game();
    }

    public void Dispose()
    {
        foreach (Player player in Player.GetAllPlayers().ToArray())
        {
            UnityEngine.Object.Destroy(player.gameObject);
        }
        UnityEngine.Object.Destroy(game.Plugin.gameObject);
        if (game.Screen != null)
        {
            UnityEngine.Object.Destroy(game.Screen.gameObject);
        }
        new Harmony(SeaShantyPlugin.PluginGuid).UnpatchAll(SeaShantyPlugin.PluginGuid);
    }
}
