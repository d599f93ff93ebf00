// Stand-in for BepInEx, the plug-in loader: the plug-in base, its attributes, logging, and a config file that is really read and written.
using System;
using System.Collections.Generic;
using System.Globalization;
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
        /// <summary>
        /// The Version argument is dropped in this stub, while BepInEx's attribute keeps it as a
        /// Version property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogWarning(object data) => Log("Warning", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level}: {_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public class ConfigEntry<T>
    {
        internal ConfigEntry(ConfigDefinition definition, T defaultValue, T value)
        {
            Definition = definition;
            DefaultValue = defaultValue;
            Value = value;
        }

        public ConfigDefinition Definition { get; }
        public T DefaultValue { get; }
        /// <summary>
        /// Setting Value here only stores it; BepInEx's setter also raises SettingChanged and saves
        /// when SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<(string Section, Func<string> Text)> _entries = new();

        public ConfigFile(string configPath)
        {
            _path = configPath;
            var section = "";
            foreach (var line in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
            {
                var parts = line.Split(new[] { '=' }, 2);
                if (line.StartsWith("[")) section = line.Trim().Trim('[', ']');
                else if (!line.StartsWith("#") && parts.Length == 2)
                    OrphanedEntries[new ConfigDefinition(section, parts[0].Trim())] = parts[1].Trim();
            }
        }

        // Values read from the file that no entry is bound to yet
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new();

        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>
        /// Binding the same section and key twice adds a second entry in this stub, while BepInEx
        /// returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var definition = new ConfigDefinition(section, key);
            // Text that cannot be converted throws here, while BepInEx logs a warning and keeps
            // the default.
            var value = OrphanedEntries.TryGetValue(definition, out var text)
                ? (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture))
                : defaultValue;
            OrphanedEntries.Remove(definition);
            var entry = new ConfigEntry<T>(definition, defaultValue, value);
            var comments = string.Concat(description.Split('\n').Select(line => $"## {line.Trim()}\n"));
            _entries.Add((section, () => $"{comments}# Default value: {Write(defaultValue)}\n{key} = {Write(entry.Value)}"));
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Save()
        {
            var texts = _entries.Select(entry => (entry.Section, Text: entry.Text()))
                .Concat(OrphanedEntries.Select(orphan => (orphan.Key.Section, Text: $"{orphan.Key.Key} = {orphan.Value}")));
            var sections = texts.GroupBy(entry => entry.Section)
                .Select(group => $"[{group.Key}]\n\n" + string.Concat(group.Select(entry => entry.Text + "\n\n")));
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, string.Concat(sections));
        }

        private static string Write(object? value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
