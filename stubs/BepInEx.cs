// Stand-in for BepInEx 5, the plugin loader: the attributes, the plugin base class, a console log
// source and a working .cfg file with the members Builder Toolkit calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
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
    public class BepInProcess : Attribute
    {
        public BepInProcess(string ProcessName) => this.ProcessName = ProcessName;

        public string ProcessName { get; }
    }

    public static class Paths
    {
        /// <summary>The folder of the plugins' .cfg files.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void LogInfo(object data) => System.Console.WriteLine("[Info   :" + SourceName + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// Unlike BepInEx, which throws an ArgumentException when maxValue is below minValue, this
        /// stub accepts any pair.
        /// </summary>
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

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile File;
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public ConfigDescription Description { get; internal set; }
        public abstract object BoxedValue { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        /// <summary>Kept within the entry's acceptable values; setting it saves the file.</summary>
        public T Value
        {
            get => _value;
            set
            {
                // Every set saves the file here, even when the value is unchanged; BepInEx returns
                // early on an equal value and saves only when SaveOnConfigSet is on.
                _value = Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
                File.Save();
            }
        }

        public override object BoxedValue => Value;
    }

    /// <summary>
    /// A .cfg file of "[Section]" headers and "Key = value" lines, '#' starting a comment. Values
    /// are written in the invariant culture; a Vector2 as "x, y".
    /// </summary>
    public class ConfigFile
    {
        private readonly Dictionary<string, string> _fromFile = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configFilePath)
        {
            ConfigFilePath = configFilePath;
            if (!System.IO.File.Exists(configFilePath)) return;
            var section = "";
            foreach (var raw in System.IO.File.ReadAllLines(configFilePath))
            {
                var line = raw.Trim();
                var eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    _fromFile[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Takes the value from the file when it is there and reads, else the default.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T> { File = this, Section = section, Key = key, Description = configDescription };
            // Binding the same section and key twice adds a second entry here, while BepInEx hands
            // back the entry already bound.
            _entries.Add(entry);
            var value = defaultValue;
            if (_fromFile.TryGetValue(section + "\n" + key, out var text))
            {
                try { value = (T)Read(text, typeof(T)); }
                catch (FormatException) { }
                catch (ArgumentException) { }
            }
            entry.Value = value;
            return entry;
        }

        /// <summary>Writes every bound entry, the sections sorted by name.</summary>
        public void Save()
        {
            // Keys read from the file but never bound are dropped when this stub saves, and only
            // the description line is written; BepInEx keeps such orphaned entries and also writes
            // type, default and range comments.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (var writer = new StreamWriter(ConfigFilePath))
            {
                foreach (var group in _entries.GroupBy(e => e.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    writer.WriteLine("[" + group.Key + "]");
                    foreach (var entry in group)
                    {
                        writer.WriteLine();
                        writer.WriteLine("## " + entry.Description.Description);
                        writer.WriteLine(entry.Key + " = " + Write(entry.BoxedValue));
                    }
                    writer.WriteLine();
                }
            }
        }

        private static string Write(object value)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (value)
            {
                // BepInEx writes a Vector2 as JSON with x and y fields rather than as "x, y".
                case Vector2 v: return v.x.ToString(inv) + ", " + v.y.ToString(inv);
                case bool b: return b ? "true" : "false";
                default: return Convert.ToString(value, inv);
            }
        }

        private static object Read(string text, Type type)
        {
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(Vector2))
            {
                var parts = text.Split(',');
                if (parts.Length != 2) throw new FormatException(text);
                return new Vector2(float.Parse(parts[0], inv), float.Parse(parts[1], inv));
            }
            return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, inv);
        }
    }
}
