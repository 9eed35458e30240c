// The host's part. As the loader, it adds the plug-in to a new GameObject, and the engine calls
// its Awake; as the game, it takes one command a line from standard input until its end.
using System;
using System.Globalization;
using System.Linq;
using SeaShanty4Heim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim;

// Reads until Console.ReadLine returns null at the end of input.
Game game = new Game();
for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    game.Command(line);
}

public class Game
{
    /// <summary>
    /// AddComponent calls the plug-in's Awake at once, so the plug-in starts while the Game is
    /// being built.
    /// </summary>
    public readonly SeaShantyPlugin Plugin = new GameObject("BepInEx_Manager").AddComponent<SeaShantyPlugin>();
    /// <summary>
    /// Null while the settings tab is closed.
    /// </summary>
    public SettingsGui.AudioSettings Screen;

    public void Command(string line)
    {
        // An empty line gives the word "", which ends at the default case.
        string[] words = line.Split(' ');
        string rest = string.Join(" ", words.Skip(1));
        // A name may hold spaces: it is the rest of the line, or the words before the emote.
        string name = words[0] == "emote" ? string.Join(" ", words.Skip(1).SkipLast(1)) : rest;
        // With duplicate names the earliest joiner wins; no match leaves null, which sends player
        // commands to the unknown-player cases.
        Player player = Player.GetAllPlayers().FirstOrDefault(each => each.GetPlayerName() == name);
        // Cases are tried in order, so each guarded case comes before the unguarded labels that
        // catch the rest.
        switch (words[0])
        {
            case "join":
                player = new GameObject(name).AddComponent<Player>();
                // The first to join becomes local; a destroyed local player compares equal to
                // null, so the next join replaces it.
                if (Player.m_localPlayer == null)
                {
                    Player.m_localPlayer = player;
                }
                break;
            case "frames":
                // Each frame calls Update on every live behaviour and moves on the clock that
                // audio follows; a count of zero or less runs no frame but still prints.
                for (int i = int.Parse(rest); i > 0; i--)
                {
                    Engine.RunFrame();
                }
                foreach (Player each in Player.GetAllPlayers())
                {
                    Console.WriteLine(each.GetPlayerName() + ": " + Playing(each.GetComponentInChildren<AudioSource>(true)));
                }
                break;
            case "board" when player != null:
                player.InNumShipVolumes++;
                break;
            case "ashore" when player != null:
                player.InNumShipVolumes = 0;
                break;
            case "emote" when player != null:
                player.StartEmote(words[words.Length - 1]);
                break;
            case "stop" when player != null:
                player.StopEmote();
                break;
            case "levelup" when player != null:
                player.OnSkillLevelup("Run", 2f);
                // The jingle is looked for on the plug-in's own object.
                AudioSource jingle = Plugin.GetComponent<AudioSource>();
                Console.WriteLine(jingle != null && jingle.isPlaying ? "jingle plays at volume " + Number(jingle.volume) : "no jingle");
                break;
            case "board":
            case "ashore":
            case "emote":
            case "stop":
            case "levelup":
                Console.WriteLine("unknown player: " + name);
                break;
            case "settings":
                if (Screen == null)
                {
                    Screen = new GameObject("Settings").AddComponent<SettingsGui.AudioSettings>();
                }
                // Runs on every "settings", also on a tab that is already open.
                Screen.Initialize();
                foreach (Transform row in Screen.transform)
                {
                    Console.WriteLine(Row(row));
                }
                break;
            case "slider" when Screen != null:
                // Invariant culture parses "0.25" with a point in any locale; setting value clamps
                // it and fires the slider's listeners.
                Control<Slider>(ShantyVolume.Label).value = float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "checkbox" when Screen != null:
                // Only the exact word "on" turns it on.
                Control<Toggle>(ShantyVolume.LevelUpLabel).isOn = rest == "on";
                break;
            case "master" when Screen != null:
                Screen.SetGlobalVolumeExceptHaptics(float.Parse(rest, CultureInfo.InvariantCulture));
                break;
            case "ok" when Screen != null:
                Screen.OnOkAsync();
                Close();
                break;
            case "back" when Screen != null:
                Screen.OnBack();
                Close();
                break;
            case "slider":
            case "checkbox":
            case "master":
            case "ok":
            case "back":
                Console.WriteLine("the settings are not open");
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    private static string Playing(AudioSource source)
    {
        if (source == null || !source.isPlaying)
        {
            return "silent";
        }
        // The float cast keeps the division from being integral: 1470 samples at 44100 Hz give
        // 0.0333, printed as 0.03.
        return source.clip.name + (source.loop ? ", looped" : ", once") + ", volume " + Number(source.volume)
            + ", at " + Number((float)source.timeSamples / source.clip.frequency) + "s";
    }

    // Its labels, then the slider's value or the checkbox's state.
    private static string Row(Transform row)
    {
        // The labels are every text in tree order, label before readout; a row without a slider is
        // read as a checkbox.
        Slider slider = row.GetComponentInChildren<Slider>(true);
        return string.Join(" ", row.GetComponentsInChildren<TMP_Text>(true).Select(text => text.text))
            + (slider != null ? " [" + Number(slider.value) + "]" : row.GetComponentInChildren<Toggle>(true).isOn ? " [x]" : " [ ]");
    }

    private T Control<T>(string label)
    {
        // Compares each row's first text, its label, with label; First throws when none matches.
        return Screen.transform.Cast<Transform>()
            .First(row => row.GetComponentInChildren<TMP_Text>(true).text == label)
            .GetComponentInChildren<T>(true);
    }

    // OK and Back close the screen; the next "settings" opens a new one.
    private void Close()
    {
        // Destroy detaches the tab, which then compares equal to null.
        UnityEngine.Object.Destroy(Screen.gameObject);
        Screen = null;
    }

    private static string Number(float value)
    {
        // 0.6 prints "0.60", with a point in any culture.
        return value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
