/*
 * Stands in for BepInEx, the mod loader: the plugin attribute, the plugin base class that gives a
 * logger and a config file, a console log source, and a config file of "[Section]", "# comment"
 * and "Key = Value" lines. Only the members the plugin calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID, Name;

        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Relative, so under the current directory unless a test points it elsewhere.
        public static string ConfigFolder = "BepInEx/config";

        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(ConfigFolder, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string name) { _name = name; }

        public void LogInfo(object data) => Console.WriteLine("[Info   :" + _name + "] " + data);
        public void LogWarning(object data) => Console.WriteLine("[Warning:" + _name + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string path) { ConfigFilePath = path; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description.Description, Value = defaultValue };
            _entries.Add(entry);
            Reload();
            if (SaveOnConfigSet)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                File.WriteAllLines(ConfigFilePath, _entries.SelectMany(e =>
                    new[] { "[" + e.Section + "]", "# " + e.Description, e.Key + " = " + e.Text }));
            }
            return entry;
        }

        // Sets each bound entry that the file holds; a missing file holds none.
        public void Reload()
        {
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith("#"))
                    _entries.Find(e => e.Section == section && e.Key == line[..eq].Trim())?.Text = line[(eq + 1)..].Trim();
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key, Description;
        internal abstract string Text { get; set; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }

        internal override string Text
        {
            get => Convert.ToString(Value);
            set => Value = (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public class ConfigDescription
    {
        public string Description;

        public ConfigDescription(string description, object acceptableValues = null) { Description = description; }
    }

    // Only carries its values: the plugin itself deals with one outside them.
    public class AcceptableValueList<T>
    {
        public T[] AcceptableValues;

        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
    }
}
