/*
 * Plays clips from 3D audio sources attached to players while they emote, picking the clip from
 * the emote, whether the player is in a ship volume, and the player's name. Awake reads config,
 * loads the embedded WAV resources through TryLoad, LoadEmbeddedClip and WavReader, and applies
 * the Harmony patches. Update then polls every player each frame, and creates, retargets or
 * destroys a child source found by SourceName. ShantyVolume holds static volume and level-up state
 * that both playback and the game's audio settings tab use. It adds a cloned slider row and a
 * cloned checkbox row to that tab, saves their values on confirm and restores the saved values on
 * back.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using HarmonyLib;
using Valheim;

namespace SeaShanty4Heim
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class SeaShantyPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also the Harmony instance id passed to PatchAll in Awake.
        /// </summary>
        public const string PluginGuid = "com.zentetix.seashanty4heim";
        public const string PluginName = "SeaShanty4Heim";
        public const string PluginVersion = "1.3.2";

        /// <summary>
        /// Resource names must match the assembly's manifest names exactly; on a mismatch
        /// LoadEmbeddedClip throws and lists the names it does have.
        /// </summary>
        private const string ShantyResource = "SeaShanty4Heim.Assets.Sea_Shanty_2.wav";
        private const string LevelUpResource = "SeaShanty4Heim.Assets.Engineer.wav";
        private const string RoarResource = "SeaShanty4Heim.Assets.ShowerHandle.wav";

        /// <summary>
        /// CreateSource names the child GameObject with this and FindSource looks it up by the same
        /// name, so the two must agree.
        /// </summary>
        private const string SourceName = "SeaShanty4Heim_Source";
        /// <summary>
        /// The emote constants are compared with == against the string synced in the player's ZDO.
        /// </summary>
        private const string DanceEmote = "dance";
        private const string HeadbangEmote = "headbang";
        private const string RoarEmote = "roar";

        // Players who get their own song, matched as a whole word anywhere in
        // the player name. The first entry that matches wins.
        private readonly NamedTrack[] shipTracks = new NamedTrack[]
        {
            new NamedTrack("Halvard", "SeaShanty4Heim.Assets.Halvard.wav"),
        };
        /// <summary>
        /// Consulted only for the dance emote off water, in array order, so an earlier entry wins
        /// when several names match.
        /// </summary>
        private readonly NamedTrack[] landTracks = new NamedTrack[]
        {
            new NamedTrack("Gunnar", "SeaShanty4Heim.Assets.Gunnar.wav"),
            new NamedTrack("Mira Kestrel", "SeaShanty4Heim.Assets.chicago.wav"),
        };

        // A roster entry: the player's name, the clip it gets, and the pattern
        // that finds the name.
        private sealed class NamedTrack
        {
            public readonly string PlayerName;
            public readonly string Resource;
            public readonly Regex Pattern;
            /// <summary>
            /// Set by LoadAll in Awake and left null when the resource is missing; Match skips null
            /// clips, so a later entry can still match that name.
            /// </summary>
            public AudioClip Clip;

            /// <summary>
            /// The pattern is built once per entry; the escaped name makes any regex characters in
            /// it literal.
            /// </summary>
            public NamedTrack(string playerName, string resource)
            {
                PlayerName = playerName;
                Resource = resource;
                // Whole word, so a name like "Handle" never fires on "UnderHandle".
                Pattern = new Regex(@"(?<![\p{L}\p{N}])" + Regex.Escape(playerName) + @"(?![\p{L}\p{N}])",
                                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            }
        }

        private AudioClip shanty;
        private AudioClip roar;
        /// <summary>
        /// True when the shanty, any named track or the roar loaded; the level-up jingle does not
        /// count, so it can play even when Update does nothing.
        /// </summary>
        private bool haveAudio;

        // The jingle for your own skill-ups, played without position.
        private static AudioClip levelUp;
        /// <summary>
        /// Static so the Harmony postfix can reach it; null when the jingle failed to load, which
        /// the postfix checks before playing.
        /// </summary>
        private static AudioSource levelUpSource;

        /// <summary>
        /// Log is assigned first because the settings patches log through it once PatchAll runs at
        /// the end.
        /// </summary>
        private void Awake()
        {
            ShantyVolume.Log = Logger;
            ShantyVolume.Config = Config.Bind("Audio", "Volume", 0.6f,
                "Playback volume, 0 to 1. Also adjustable in game under Settings > Audio.");
            // Seeding Live from config makes Effective correct before the settings tab is ever
            // opened.
            ShantyVolume.Live = ShantyVolume.Config.Value;
            ShantyVolume.LevelUpConfig = Config.Bind("Audio", "LevelUpSound", true,
                "Play a jingle when one of your own skills levels up. Also toggleable in game under Settings > Audio.");
            ShantyVolume.LevelUpLive = ShantyVolume.LevelUpConfig.Value;
            // Master starts from the saved platform preference, defaulting to 1, until
            // Patch_Master sees the game set it.
            ShantyVolume.Master = PlatformPrefs.GetFloat("MasterVolume", 1f);

            shanty = TryLoad(ShantyResource, "SeaShanty2", required: true);
            haveAudio = shanty != null;
            haveAudio |= LoadAll(shipTracks);
            haveAudio |= LoadAll(landTracks);

            roar = TryLoad(RoarResource, "ShowerHandle", required: false);
            haveAudio |= roar != null;

            levelUp = TryLoad(LevelUpResource, "Engineer", required: false);
            if (levelUp != null)
            {
                levelUpSource = gameObject.AddComponent<AudioSource>();
                levelUpSource.playOnAwake = false;
                levelUpSource.spatialBlend = 0f;              // you hear your own level-up
            }

            // PatchAll applies every [HarmonyPatch] class in this assembly: the skill level-up
            // postfix and the four audio settings patches.
            new Harmony(PluginGuid).PatchAll();
        }

        // Each frame, start, keep or stop the sound attached to every player
        // according to the emote they are in and where they stand.
        private void Update()
        {
            // With no clip loaded, no source is ever created.
            if (!haveAudio)
            {
                return;
            }
            foreach (Player player in Player.GetAllPlayers())
            {
                if (player == null)
                {
                    continue;
                }
                AudioClip want = TrackFor(player);
                AudioSource source = FindSource(player);
                if (want == null)
                {
                    // Example: once a roar ends, isPlaying turns false and the source is destroyed
                    // on the next frame that wants nothing.
                    if (source != null && (source.clip != roar || !source.isPlaying))
                    {
                        // A :roar: that is still playing is left to finish.
                        Destroy(source.gameObject);
                    }
                    continue;
                }
                if (source == null)
                {
                    source = CreateSource(player);
                }
                // Set every frame so slider and master volume changes apply to sources already
                // playing.
                source.volume = ShantyVolume.Effective;
                // A source already playing the wanted clip is left alone. A roar that has ended
                // while the player is still in the roar emote fails isPlaying and plays again from
                // the start.
                if (source.clip != want || !source.isPlaying)
                {
                    source.clip = want;
                    // The roar is one shot; the track loops.
                    source.loop = want != roar;
                    // A fresh source picks up the song where another player's
                    // copy of it already is.
                    source.timeSamples = want == roar ? 0 : PlayheadFor(want);
                    source.Play();
                }
            }
        }

        /// <summary>
        /// Roar gives the roar clip only to names that pass IsShowerHandle. Headbang gives a
        /// name-matched ship track only on water. Dance gives the shanty on water regardless of
        /// name, otherwise a name-matched land track. Any other emote, or none, gives null.
        /// Example: an unlisted name dancing on land gets null, so Update removes that player's
        /// source.
        /// </summary>
        private AudioClip TrackFor(Player player)
        {
            string emote = CurrentEmote(player);
            if (emote == null)
            {
                return null;
            }
            string playerName = player.GetPlayerName();
            // Any positive count of ship volumes counts as being on water.
            bool onWater = player.InNumShipVolumes > 0;
            if (emote == RoarEmote)
            {
                return IsShowerHandle(playerName) ? roar : null;
            }
            if (emote == HeadbangEmote)
            {
                return onWater ? Match(shipTracks, playerName) : null;
            }
            if (emote == DanceEmote)
            {
                return onWater ? shanty : Match(landTracks, playerName);
            }
            return null;
        }

        // The emote a player is in, read from the synced emote string.
        private static string CurrentEmote(Player player)
        {
            // Players who are not emoting return null before any ZDO lookup.
            if (!player.InEmote())
            {
                return null;
            }
            // A missing ZDOMan or ZDO makes this null, which TrackFor treats as no emote.
            ZDO zdo = ZDOMan.instance?.GetZDO(player.GetZDOID());
            return zdo?.GetString(ZDOVars.s_emote, string.Empty);
        }

        private static bool IsShowerHandle(string playerName)
        {
            // Both substrings can appear anywhere, in either order and ignoring case, with no
            // whole-word rule, so "HandleShower" also passes.
            return playerName.IndexOf("shower", StringComparison.OrdinalIgnoreCase) >= 0
                && playerName.IndexOf("handle", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static AudioClip Match(NamedTrack[] tracks, string playerName)
        {
            // An empty or null name never matches any entry.
            if (string.IsNullOrEmpty(playerName))
            {
                return null;
            }
            foreach (NamedTrack track in tracks)
            {
                if (track.Clip != null && track.Pattern.IsMatch(playerName))
                {
                    return track.Clip;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries every entry even after a failure and reports whether at least one clip loaded.
        /// </summary>
        private bool LoadAll(NamedTrack[] tracks)
        {
            bool any = false;
            foreach (NamedTrack track in tracks)
            {
                track.Clip = TryLoad(track.Resource, track.PlayerName, required: false);
                any |= track.Clip != null;
            }
            return any;
        }

        /// <summary>
        /// The holder is parented without keeping world position, so it sits at the player's origin
        /// and moves with them. Volume fades linearly from 5 m to silence at 50 m, and doppler is
        /// off. Update overrides loop for each clip it plays.
        /// </summary>
        private AudioSource CreateSource(Player player)
        {
            GameObject holder = new GameObject(SourceName);
            holder.transform.SetParent(player.transform, false);
            AudioSource source = holder.AddComponent<AudioSource>();
            source.loop = true;
            source.spatialBlend = 1f;                       // 3D, follows the player
            source.rolloffMode = AudioRolloffMode.Linear;   // what owns the silence at 50 m
            source.minDistance = 5f;
            source.maxDistance = 50f;
            source.dopplerLevel = 0f;
            return source;
        }

        // Where the song is, read off any player's source already playing it.
        private int PlayheadFor(AudioClip clip)
        {
            // Also scans the asking player. The first copy found playing the same clip supplies
            // its sample position; with none, the song starts at 0.
            foreach (Player player in Player.GetAllPlayers())
            {
                AudioSource other = FindSource(player);
                if (other != null && other.isPlaying && other.clip == clip)
                {
                    return other.timeSamples;
                }
            }
            return 0;
        }

        private static AudioSource FindSource(Player player)
        {
            if (player == null)
            {
                return null;
            }
            // Transform.Find with a plain name searches only direct children of the player.
            Transform holder = player.transform.Find(SourceName);
            return holder == null ? null : holder.GetComponent<AudioSource>();
        }

        // A missing shanty WAV is a broken install, so it is loud; the optional
        // tracks only come in builds where the file is actually there.
        private AudioClip TryLoad(string resourceName, string clipName, bool required)
        {
            // Every failure returns null, which callers treat as a clip to skip. A missing
            // optional resource is logged as info; anything else, including a missing required
            // one, is logged as an error.
            try
            {
                AudioClip clip = LoadEmbeddedClip(resourceName, clipName);
                Logger.LogInfo(string.Format("Loaded {0}: {1:F0}s, {2}ch @ {3}Hz.",
                    clipName, clip.length, clip.channels, clip.frequency));
                return clip;
            }
            catch (FileNotFoundException) when (!required)
            {
                Logger.LogInfo("No " + clipName + " track embedded in this build, skipping it.");
                return null;
            }
            catch (Exception e)
            {
                Logger.LogError("Could not load " + clipName + ", it will stay silent: " + e.Message);
                return null;
            }
        }

        // Reads the whole resource into bytes, decodes the WAV and builds the
        // clip from its samples.
        private AudioClip LoadEmbeddedClip(string resourceName, string clipName)
        {
            // The executing assembly is this plugin's own, where the WAVs are embedded.
            Assembly assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("embedded resource '" + resourceName
                        + "' is missing, the assembly has: " + string.Join(", ", assembly.GetManifestResourceNames()));
                }
                // The buffer is sized from the stream length and filled in a loop because Read may
                // return fewer bytes than asked. A read of 0 before the buffer is full throws.
                byte[] wav = new byte[stream.Length];
                int filled = 0;
                while (filled < wav.Length)
                {
                    int got = stream.Read(wav, filled, wav.Length - filled);
                    if (got == 0)
                    {
                        throw new EndOfStreamException(string.Format("resource ended after {0} of {1} bytes", filled, wav.Length));
                    }
                    filled += got;
                }
                int channels;
                int frequency;
                float[] samples = WavReader.Read(wav, out channels, out frequency);
                // Length is in frames, that is interleaved samples divided by channels. Example:
                // 88200 stereo samples give 44100 frames, one second at 44100 Hz. The clip is not
                // streamed, so all samples are set at once.
                AudioClip clip = AudioClip.Create(clipName, samples.Length / channels, channels, frequency, false);
                clip.SetData(samples, 0);
                return clip;
            }
        }

        // Plays the jingle when one of the local player's skills levels up.
        [HarmonyPatch(typeof(Player), "OnSkillLevelup")]
        private static class Patch_SkillLevelup
        {
            private static void Postfix(Player __instance)
            {
                // Level-ups of other players are ignored, as are level-ups when the checkbox is
                // off or the jingle did not load.
                if (__instance != Player.m_localPlayer || levelUpSource == null || !ShantyVolume.LevelUpLive)
                {
                    return;
                }
                // Uses the same Effective volume as the player songs.
                levelUpSource.volume = ShantyVolume.Effective;
                levelUpSource.PlayOneShot(levelUp);
            }
        }
    }

    // Decodes 16-bit PCM WAV files into interleaved float samples.
    public static class WavReader
    {
        /// <summary>
        /// Checks the RIFF and WAVE tags at offsets 0 and 8, then walks chunks from offset 12 until
        /// it reaches data.
        /// </summary>
        public static float[] Read(byte[] wav, out int channels, out int frequency)
        {
            // 44 bytes is the size of the smallest canonical header with fmt and data chunk
            // headers.
            if (wav == null || wav.Length < 44 || Tag(wav, 0) != "RIFF" || Tag(wav, 8) != "WAVE")
            {
                throw new FormatException("not a RIFF/WAVE file");
            }

            channels = 0;
            frequency = 0;
            int bits = 0;
            int data = -1;
            int byteCount = 0;

            // Audacity and ffmpeg leave LIST/fact/id3 chunks between fmt and data.
            int at = 12;
            while (at + 8 <= wav.Length)
            {
                string id = Tag(wav, at);
                int size = BitConverter.ToInt32(wav, at + 4);
                int body = at + 8;
                // A negative or overlong size is clamped to the bytes left. Example: a data chunk
                // claiming 1000 bytes with only 500 remaining yields 250 samples instead of
                // reading past the array.
                if (size < 0 || body + size > wav.Length)
                {
                    size = wav.Length - body;
                }
                // Standard fmt layout: channel count at +2, sample rate at +4, bits per sample at
                // +14.
                if (id == "fmt " && size >= 16)
                {
                    channels = BitConverter.ToInt16(wav, body + 2);
                    frequency = BitConverter.ToInt32(wav, body + 4);
                    bits = BitConverter.ToInt16(wav, body + 14);
                }
                else if (id == "data")
                {
                    data = body;
                    byteCount = size;
                    break;
                }
                // Example: a 7-byte chunk is followed by a pad byte, so the next chunk starts at
                // body + 8.
                at = body + size + (size & 1);  // RIFF chunks are word aligned
            }

            // The loop stops at data, so a fmt chunk placed after data is never read and ends up
            // here.
            if (channels <= 0 || frequency <= 0)
            {
                throw new FormatException("no usable fmt chunk");
            }
            if (data < 0)
            {
                throw new FormatException("no data chunk");
            }
            if (bits != 16)
            {
                throw new FormatException(string.Format("{0}-bit audio; re-save the file as 16-bit PCM", bits));
            }

            // Two bytes per sample; an odd trailing byte is dropped.
            float[] samples = new float[byteCount / 2];
            for (int i = 0; i < samples.Length; i++)
            {
                int sampleAt = data + i * 2;
                // Little-endian signed 16-bit divided by 32768, giving -1 up to just under 1.
                // Example: bytes 0x00, 0x80 give -32768, which maps to -1.0.
                samples[i] = (short)(wav[sampleAt] | (wav[sampleAt + 1] << 8)) / 32768f;
            }
            return samples;
        }

        private static string Tag(byte[] wav, int at)
        {
            // Reads four bytes as an ASCII chunk id.
            return System.Text.Encoding.ASCII.GetString(wav, at, 4);
        }
    }

    // The extra volume slider and level-up checkbox in the game's audio
    // settings, and the values playback reads from them.
    public static class ShantyVolume
    {
        public const string Label = "Shanty4Heim Sound";
        public const string LevelUpLabel = "Shanty4Heim Level-up Sound";
        /// <summary>
        /// The row names also serve as markers; Build stops early if RowName already exists under
        /// the row's parent.
        /// </summary>
        private const string RowName = "Shanty4HeimVolumeRow";
        private const string LevelUpRowName = "Shanty4HeimLevelUpRow";

        public static ManualLogSource Log;
        public static ConfigEntry<float> Config;
        public static ConfigEntry<bool> LevelUpConfig;
        /// <summary>
        /// The values playback reads. They follow the controls at once, while the config entries
        /// change only on confirm.
        /// </summary>
        public static float Live = 0.6f;
        public static bool LevelUpLive = true;
        public static float Master = 1f;

        /// <summary>
        /// The controls from the last successful Build, read by the confirm patch; null if building
        /// failed.
        /// </summary>
        private static Slider slider;
        private static Toggle levelUpToggle;

        // Playback scales by the game's master volume.
        public static float Effective
        {
            // Example: Live 0.6 with Master 0.5 gives 0.3; each factor is clamped to 0..1 first.
            get { return Mathf.Clamp01(Live) * Mathf.Clamp01(Master); }
        }

        private static void UpdateText(TMP_Text text, float value)
        {
            if (text != null)
            {
                // Example: 0.6 shows as "60%".
                text.text = Mathf.Round(value * 100f).ToString() + "%";
            }
        }

        // The ancestor of control that sits beside an ancestor of neighbour under the same
        // parent: the row holding control.
        private static Transform RowOf(Transform control, Transform neighbour)
        {
            // Each ancestor of control is tried from the nearest outward, so the lowest ancestor
            // sharing a parent with some ancestor of neighbour is returned, which is the row
            // holding control without its neighbour.
            for (Transform a = control; a != null; a = a.parent)
            {
                for (Transform b = neighbour; b != null; b = b.parent)
                {
                    // a != b stops a shared ancestor from matching itself.
                    if (a != b && a.parent != null && a.parent == b.parent)
                    {
                        return a;
                    }
                }
            }
            // With no common parent, the fallback is control's parent, or control itself at the root.
            return control.parent == null ? control : control.parent;
        }

        /// <summary>
        /// Reads the settings' private fields by name through Traverse; a field that is absent
        /// yields null, which the checks below handle.
        /// </summary>
        private static void Build(SettingsGui.AudioSettings settings)
        {
            Traverse audio = Traverse.Create(settings);
            Slider music = audio.Field("m_musicVolumeSlider").GetValue<Slider>();
            Slider sfx = audio.Field("m_sfxVolumeSlider").GetValue<Slider>();
            TMP_Text musicValue = audio.Field("m_musicVolumeText").GetValue<TMP_Text>();
            Toggle continuousMusic = audio.Field("m_continousMusic").GetValue<Toggle>();
            if (music == null || sfx == null)
            {
                Log.LogWarning("Audio settings sliders not found; leaving the settings tab alone.");
                return;
            }

            // The music slider's ancestor that is a sibling of an ancestor of the sfx slider,
            // taken as the music row.
            Transform row = RowOf(music.transform, sfx.transform);
            if (row.parent == null)
            {
                Log.LogWarning("Music row '" + row.name + "' has no parent to add a row to.");
                return;
            }
            // Guards against a second Initialize adding a duplicate row.
            if (row.parent.Find(RowName) != null)
            {
                return;
            }

            // The whole music row is cloned with its children and inserted right after the
            // original.
            Transform added = UnityEngine.Object.Instantiate(row, row.parent);
            added.name = RowName;
            added.SetSiblingIndex(row.GetSiblingIndex() + 1);

            slider = added.GetComponentInChildren<Slider>(true);
            if (slider == null)
            {
                Log.LogWarning("Cloned row '" + row.name + "' had no Slider; removing it again.");
                UnityEngine.Object.Destroy(added.gameObject);
                return;
            }
            // Replace the clone's listeners, then show the configured value.
            slider.onValueChanged = new Slider.SliderEvent();
            // SetValueWithoutNotify keeps the listener from firing; the value is clamped to the
            // slider's own range.
            slider.SetValueWithoutNotify(Mathf.Clamp(Config.Value, slider.minValue, slider.maxValue));

            // Every copied label becomes the new label, except the readout,
            // which follows the value.
            TMP_Text[] original = row.GetComponentsInChildren<TMP_Text>(true);
            TMP_Text[] copied = added.GetComponentsInChildren<TMP_Text>(true);
            // The readout's index in the original row is reused for the clone, which relies on
            // both lookups returning children in the same order. At -1, every label becomes Label
            // and the readout stays unset, so UpdateText does nothing.
            int readoutAt = Array.IndexOf(original, musicValue);
            TMP_Text valueText = null;
            for (int i = 0; i < copied.Length; i++)
            {
                if (i == readoutAt)
                {
                    valueText = copied[i];
                }
                else
                {
                    copied[i].text = Label;
                }
            }
            UpdateText(valueText, slider.value);

            // Only Live changes here; Config is written when OK is pressed.
            slider.onValueChanged.AddListener(value =>
            {
                Live = value;
                UpdateText(valueText, value);
            });

            Log.LogInfo("Added the '" + Label + "' slider under '" + row.name + "' "
                + string.Format("({0} label(s), readout index {1}).", copied.Length, readoutAt));

            // The music slider is passed as the neighbour so RowOf separates the checkbox row from
            // the music row.
            BuildToggle(continuousMusic, music.transform, added);
        }

        // The level-up checkbox is a copy of the continuous-music row, placed
        // under the new slider.
        private static void BuildToggle(Toggle musicToggle, Transform musicSlider, Transform shantyRow)
        {
            if (musicToggle == null)
            {
                Log.LogWarning("Continuous music toggle not found; leaving the checkbox out.");
                return;
            }
            // Accepts only a row with exactly one Toggle and no Slider, so a shared container is
            // not cloned.
            Transform checkbox = RowOf(musicToggle.transform, musicSlider);
            if (checkbox.GetComponentsInChildren<Toggle>(true).Length != 1
                || checkbox.GetComponentInChildren<Slider>(true) != null)
            {
                Log.LogWarning("'" + checkbox.name + "' does not look like a single checkbox row; "
                    + "leaving the checkbox out.");
                return;
            }

            // Parented beside the new slider row and inserted just after it.
            Transform added = UnityEngine.Object.Instantiate(checkbox, shantyRow.parent);
            added.name = LevelUpRowName;
            added.SetSiblingIndex(shantyRow.GetSiblingIndex() + 1);
            levelUpToggle = added.GetComponentInChildren<Toggle>(true);
            if (levelUpToggle == null)
            {
                Log.LogWarning("Cloned row '" + checkbox.name + "' had no Toggle; removing it again.");
                UnityEngine.Object.Destroy(added.gameObject);
                return;
            }
            // Replace the clone's listeners and seed from the configured value.
            levelUpToggle.onValueChanged = new Toggle.ToggleEvent();
            levelUpToggle.SetIsOnWithoutNotify(LevelUpConfig.Value);
            // Only LevelUpLive changes until OK is pressed.
            levelUpToggle.onValueChanged.AddListener(value => LevelUpLive = value);
            // Each copied label, with none kept as a readout, gets the level-up label.
            foreach (TMP_Text label in added.GetComponentsInChildren<TMP_Text>(true))
            {
                label.text = LevelUpLabel;
            }
            Log.LogInfo("Added the '" + LevelUpLabel + "' checkbox under the '" + Label + "' slider.");
        }

        [HarmonyPatch(typeof(SettingsGui.AudioSettings), "Initialize")]
        private static class Patch_Initialize
        {
            private static void Postfix(SettingsGui.AudioSettings __instance)
            {
                try
                {
                    // Exceptions are caught and logged, so the settings tab still opens without
                    // the added rows.
                    Build(__instance);
                }
                catch (Exception e)
                {
                    Log.LogError(string.Format("Could not add the '{0}' slider: {1}", Label, e));
                }
            }
        }

        [HarmonyPatch(typeof(SettingsGui.AudioSettings), "OnOkAsync")]
        private static class Patch_OnOk
        {
            /// <summary>
            /// Runs before OnOkAsync, copying the controls into the config entries.
            /// </summary>
            private static void Prefix()
            {
                if (slider != null)
                {
                    Config.Value = Mathf.Clamp01(slider.value);
                }
                if (levelUpToggle != null)
                {
                    LevelUpConfig.Value = levelUpToggle.isOn;
                }
                // Re-derived from the config so the live values match what was stored, even when a
                // control is null.
                Live = Mathf.Clamp01(Config.Value);
                LevelUpLive = LevelUpConfig.Value;
            }
        }

        // Going back drops unconfirmed changes and restores the saved values.
        [HarmonyPatch(typeof(SettingsGui.AudioSettings), "OnBack")]
        private static class Patch_OnBack
        {
            /// <summary>
            /// Runs after OnBack, undoing any live changes from the slider or checkbox that were
            /// not confirmed.
            /// </summary>
            private static void Postfix()
            {
                Live = Mathf.Clamp01(Config.Value);
                LevelUpLive = LevelUpConfig.Value;
            }
        }

        [HarmonyPatch(typeof(SettingsGui.AudioSettings), "SetGlobalVolumeExceptHaptics")]
        private static class Patch_Master
        {
            /// <summary>
            /// __0 is the patched method's first argument, the global volume, clamped before
            /// Effective uses it.
            /// </summary>
            private static void Prefix(float __0)
            {
                Master = Mathf.Clamp01(__0);
            }
        }
    }
}
