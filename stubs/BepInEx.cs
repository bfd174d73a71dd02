// Stand-in for the BepInEx mod loader: the plugin base class and attributes, the config folder, a
// log source that prints one line per message, and a config file that really reads and writes its
// .cfg file ([Section], "## description" lines, "Key = value").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) => this.ProcessName = ProcessName;

        public string ProcessName { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// Writable here so that a host can point it anywhere. BepInEx sets its config path itself
        /// at startup.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        /// <summary>
        /// Each message goes straight to the console here. BepInEx instead raises a log event that
        /// its registered listeners, such as the console and the disk log, write out.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), string> _stored = new();
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (var line in File.ReadAllLines(configPath).Select(text => text.Trim()))
                {
                    if (line.StartsWith('[') && line.EndsWith(']'))
                        section = line[1..^1];
                    else if (!line.StartsWith('#') && line.IndexOf('=') is var split and > 0)
                        _stored[(section, line[..split].Trim())] = line[(split + 1)..].Trim();
                }
            }
            if (saveOnInit)
                Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Returns the entry already bound under this section and key, else binds one with the value
        /// stored in the file, or the default, and writes the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (_entries.TryGetValue((section, key), out var bound))
                return (ConfigEntry<T>)bound;
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (_stored.TryGetValue((section, key), out var text))
                entry.Value = (T)(typeof(T) == typeof(string) ? text
                    : typeof(T).IsEnum ? Enum.Parse(typeof(T), text, true)
                    : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            _entries[(section, key)] = entry;
            Save();
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Writes every bound entry, and keeps the stored values no one has bound.</summary>
        public void Save()
        {
            foreach (var entry in _entries.Values)
                _stored[(entry.Section, entry.Key)] = Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture);
            var text = new StringBuilder();
            foreach (var section in _stored.GroupBy(pair => pair.Key.Section))
            {
                text.Append('[').Append(section.Key).AppendLine("]").AppendLine();
                foreach (var pair in section)
                {
                    if (_entries.TryGetValue(pair.Key, out var entry) && entry.Description?.Description is { Length: > 0 } description)
                        foreach (var line in description.Split('\n'))
                            text.Append("## ").AppendLine(line);
                    // Only the section header, the "##" description lines and "key = value" are
                    // written. BepInEx's own file also carries a header line and, per setting,
                    // comments giving its type, default value and acceptable values.
                    text.Append(pair.Key.Key).Append(" = ").AppendLine(pair.Value).AppendLine();
                }
            }
            var directory = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(directory))
                Directory.CreateDirectory(directory);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, ConfigDescription description)
        {
            Section = section;
            Key = key;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, description) => Value = defaultValue;

        /// <summary>Kept within the description's acceptable values.</summary>
        public T Value
        {
            get => _value;
            set => _value = Description?.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
        }

        public override object BoxedValue => Value;
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }
}
