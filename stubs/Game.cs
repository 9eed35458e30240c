// Stand-in for the game, not the game itself: the player with its emotes, ship volumes and
// skill-ups, the synced objects (ZDOs) that carry a player's emote, the platform preferences and
// the audio settings tab, with only the members that the plug-in and the host call. The methods
// that the plug-in patches are kept out of line, so that a patch on them is always reached.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A player; its name is its object's name.
public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    private ZDOID m_zdoid;
    private bool m_inEmote;

    // How many ship volumes the player stands in.
    public int InNumShipVolumes { get; set; }

    public static List<Player> GetAllPlayers()
    {
        return s_players;
    }

    private void Awake()
    {
        s_players.Add(this);
        m_zdoid = ZDOMan.instance.CreateNewZDO();
    }

    private void OnDestroy()
    {
        s_players.Remove(this);
    }

    public string GetPlayerName()
    {
        return name;
    }

    public ZDOID GetZDOID()
    {
        return m_zdoid;
    }

    public bool InEmote()
    {
        return m_inEmote;
    }

    // The emote's name is synced in the player's ZDO.
    public void StartEmote(string emote)
    {
        m_inEmote = true;
        ZDOMan.instance.GetZDO(m_zdoid).Set(ZDOVars.s_emote, emote);
    }

    public void StopEmote()
    {
        m_inEmote = false;
        ZDOMan.instance.GetZDO(m_zdoid).Set(ZDOVars.s_emote, "");
    }

    // The game calls this when one of the player's skills reaches a new level.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSkillLevelup(string skill, float level)
    {
    }
}

public readonly record struct ZDOID(long Id);

// A synced object: its values are kept by the hash of their names.
public class ZDO
{
    private readonly Dictionary<int, string> strings = new Dictionary<int, string>();

    public void Set(int hash, string value)
    {
        strings[hash] = value;
    }

    public string GetString(int hash, string defaultValue)
    {
        return strings.TryGetValue(hash, out string value) ? value : defaultValue;
    }
}

public class ZDOMan
{
    public static readonly ZDOMan instance = new ZDOMan();
    private readonly Dictionary<ZDOID, ZDO> zdos = new Dictionary<ZDOID, ZDO>();

    public ZDOID CreateNewZDO()
    {
        ZDOID id = new ZDOID(zdos.Count + 1);
        zdos[id] = new ZDO();
        return id;
    }

    public ZDO GetZDO(ZDOID id)
    {
        return zdos.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }
}

public static class ZDOVars
{
    public static readonly int s_emote = "emote".GetHashCode();
}

// The game's saved preferences, here kept in memory.
public static class PlatformPrefs
{
    private static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

    public static float GetFloat(string key, float defaultValue)
    {
        return floats.TryGetValue(key, out float value) ? value : defaultValue;
    }

    public static void SetFloat(string key, float value)
    {
        floats[key] = value;
    }
}

namespace Valheim
{
    // The settings screen; only its audio tab is here.
    public class SettingsGui
    {
        // The audio tab. Its object holds a row each for music volume, sfx volume and continuous
        // music, side by side, each row named by its label.
        public class AudioSettings : MonoBehaviour
        {
            private Slider m_musicVolumeSlider;
            private TMP_Text m_musicVolumeText;
            private Slider m_sfxVolumeSlider;
            private Toggle m_continousMusic;

            private void Awake()
            {
                m_musicVolumeSlider = SliderRow("Music volume", out m_musicVolumeText);
                m_sfxVolumeSlider = SliderRow("Sfx volume", out _);
                m_continousMusic = Part<Toggle>(Row("Continuous music"), "Toggle");
            }

            private Slider SliderRow(string label, out TMP_Text readout)
            {
                Transform row = Row(label);
                Slider slider = Part<Slider>(row, "Slider");
                slider.value = 1f;
                readout = Part<TMP_Text>(row, "Value");
                readout.text = "100%";
                return slider;
            }

            private Transform Row(string label)
            {
                Transform row = new GameObject(label).transform;
                row.SetParent(transform, false);
                Part<TMP_Text>(row, "Label").text = label;
                return row;
            }

            private static T Part<T>(Transform row, string name) where T : Component, new()
            {
                GameObject part = new GameObject(name);
                part.transform.SetParent(row, false);
                return part.AddComponent<T>();
            }

            // Opening the tab.
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Initialize()
            {
            }

            // The OK button.
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void OnOkAsync()
            {
            }

            // The Back button.
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void OnBack()
            {
            }

            // The master volume: every sound but haptics.
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void SetGlobalVolumeExceptHaptics(float volume)
            {
                PlatformPrefs.SetFloat("MasterVolume", volume);
            }
        }
    }
}
