/*
 * Registers the plugin, binds a Mode setting limited to six values and applies the Harmony
 * patches. Update checks the config file's write time at most twice a second of unscaled time, and
 * only when it moved does it reload, normalize the mode and, if that differs from the last one
 * seen, log it and show a centered message naming the choice. The summoning patch reads Mode on
 * every use, so a reload takes effect at the next summon without patching again.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace SpiritPick
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "zenmeria.SpiritPick";
        public const string Name = "SpiritPick";
        public const string Version = "1.0.0";

        /// <summary>
        /// Matching is exact and case-sensitive, so "wolf" falls back to Fill.
        /// </summary>
        private static readonly string[] Modes = { "Fill", "Random", "Bear", "Moose", "Wolf", "Boar" };

        internal static BepInEx.Logging.ManualLogSource Log;
        internal static ConfigEntry<string> ModeEntry;

        /// <summary>
        /// Read fresh on each access; a null entry before Awake or any unknown value yields Fill
        /// without a warning.
        /// </summary>
        internal static string Mode => Normalize(ModeEntry?.Value);

        private static string Normalize(string value, bool warn = false)
        {
            foreach (string m in Modes)
            {
                if (m == value) return m;
            }
            if (warn) Log.LogWarning("Unknown Mode '" + value + "', using Fill");
            return "Fill";
        }

        private Harmony _harmony;
        private DateTime _configWrite;
        private float _nextPoll;
        private string _lastMode;

        private void Awake()
        {
            Log = Logger;
            ModeEntry = Config.Bind("General", "Mode", "Fill",
                new ConfigDescription("Which animal the Spirit Caller staff summons.", new AcceptableValueList<string>(Modes)));
            Config.SaveOnConfigSet = false;
            // Baseline taken at startup so the file as first loaded does not count as an edit.
            _configWrite = WriteTime();
            _lastMode = Normalize(ModeEntry.Value, warn: true);

            _harmony = new Harmony(Guid);
            _harmony.PatchAll();
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchAll(Guid);
        }

        // Polling for a changed write time catches edits to the config file.
        private DateTime WriteTime()
        {
            string path = Config.ConfigFilePath;
            // A missing file gives default, so its later creation counts as a change.
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : default;
        }

        private void Update()
        {
            // Unscaled time keeps polling even when the time scale is zero.
            if (Time.unscaledTime < _nextPoll) return;
            _nextPoll = Time.unscaledTime + 0.5f;

            DateTime current = WriteTime();
            if (current == _configWrite) return;
            _configWrite = current;
            Config.Reload();
            string now = Normalize(ModeEntry.Value, warn: true);
            // Saving the file with the same mode, or with another unknown value that also becomes
            // Fill, shows nothing.
            if (now == _lastMode) return;
            _lastMode = now;
            Log.LogInfo("Mode changed to " + now);
            // The change is always logged, but the message appears only while a local player and
            // the HUD exist.
            if (Player.m_localPlayer != null && MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center,
                    Text.T("Spirits: ", "Espíritus: ") + Label(now));
        }

        private static string Label(string mode)
        {
            // Animal modes take the localized creature name from the prefab's Character component.
            if (SpawnPatch.Species.TryGetValue(mode, out string prefab))
            {
                Character c = ZNetScene.instance?.GetPrefab(prefab)?.GetComponent<Character>();
                if (c != null) return Localization.instance.Localize(c.m_name);
            }
            return mode == "Fill" ? Text.T("Fill", "Rellenar") : Text.T("Random", "Aleatorio");
        }
    }
}
