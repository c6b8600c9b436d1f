// Stand-in for BepInEx, the plug-in loader: plug-in attributes and base class, the log source,
// the chainloader's plug-in table (filled by the example host) and a working ConfigFile that keeps
// settings in BepInEx/config/<GUID>.cfg as the real loader does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name; this.Version = new Version(Version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public string ProcessName { get; }
        public BepInProcess(string ProcessName) { this.ProcessName = ProcessName; }
    }

    /// <summary>
    /// This stub's PluginInfo holds nothing. BepInEx's PluginInfo carries the plug-in's metadata,
    /// processes, dependencies, location and instance.
    /// </summary>
    public class PluginInfo
    {
    }

    public static class Paths
    {
        /// <summary>
        /// This stub roots the folder at the process's working directory. BepInEx derives it from
        /// the game's root folder, whatever the working directory is.
        /// </summary>
        public static string BepInExRootPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "BepInEx"); } }
        public static string ConfigPath { get { return Path.Combine(BepInExRootPath, "config"); } }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            if (meta == null) throw new InvalidOperationException("No BepInPlugin attribute on " + GetType().FullName);
            // Every plug-in gets a new, empty PluginInfo, and Chainloader.PluginInfos is never
            // read here. BepInEx takes the plug-in's entry from that table by GUID, or builds one
            // from the metadata and instance.
            Info = new PluginInfo();
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// This stub has three plain levels numbered from zero. BepInEx's LogLevel is a flags enum with
    /// None, Fatal, Error, Warning, Message, Info, Debug and All, and its ManualLogSource also has
    /// LogFatal, LogMessage and LogDebug.
    /// </summary>
    public enum LogLevel { Error, Warning, Info }

    /// <summary>Writes "[Level:Source] text" lines to the console.</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        /// <summary>
        /// This stub writes straight to the console. In BepInEx the source only raises a log event,
        /// which the registered listeners (console, disk log, Unity log) write out.
        /// </summary>
        public void Log(LogLevel level, object data) { Console.WriteLine("[" + level + ":" + SourceName + "] " + data); }
        public void LogError(object data) { Log(LogLevel.Error, data); }
        public void LogWarning(object data) { Log(LogLevel.Warning, data); }
        public void LogInfo(object data) { Log(LogLevel.Info, data); }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// This stub stores section and key unchecked. BepInEx's ConfigDefinition throws on null
        /// and on names holding characters such as '=', brackets, quotes or line breaks.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition o) { return o != null && o.Section == Section && o.Key == Key; }
        public override bool Equals(object o) { return Equals(o as ConfigDefinition); }
        public override int GetHashCode() { return (Section + "\u0001" + Key).GetHashCode(); }
        public override string ToString() { return Section + "." + Key; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        public AcceptableValueRange(T minValue, T maxValue)
        {
            // This stub accepts equal ends. BepInEx's AcceptableValueRange requires the minimum to
            // be strictly below the maximum and throws on null ends.
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("the range ends below its start");
            MinValue = minValue; MaxValue = maxValue;
        }
        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
        public override string ToDescriptionString() { return "# Range: " + ConfigFile.Write(MinValue) + " to " + ConfigFile.Write(MaxValue); }
    }

    public class ConfigDescription
    {
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description ?? ""; AcceptableValues = acceptableValues;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, ConfigDescription desc)
        {
            ConfigFile = file; Definition = def; SettingType = type; Description = desc ?? ConfigDescription.Empty;
            DefaultValue = defaultValue;
        }

        public string GetSerializedValue() { return ConfigFile.Write(BoxedValue); }
        public void SetSerializedValue(string text)
        {
            try { BoxedValue = ConfigFile.Read(text, SettingType); }
            catch (Exception e) { Console.WriteLine("[Warning:BepInEx] Config value of " + Definition + " could not be parsed (" + e.Message + ")"); }
        }

        protected object ClampValue(object value)
        {
            return Description.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, ConfigDescription desc)
            : base(file, def, typeof(T), defaultValue, desc)
        {
            _value = (T)ClampValue(defaultValue);
        }

        public T Value
        {
            get { return _value; }
            set
            {
                value = (T)ClampValue(value);
                if (Equals(_value, value)) return;
                _value = value;
                // The stub only saves here, and has no events. In BepInEx a changed value also
                // raises the entry's and the file's SettingChanged events.
                ConfigFile.OnSettingChanged();
            }
        }

        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly List<ConfigDefinition> _order = new List<ConfigDefinition>();
        readonly Dictionary<ConfigDefinition, string> _orphans = new Dictionary<ConfigDefinition, string>();
        readonly BepInPlugin _owner;
        bool _loading;

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            _owner = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }


        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        }
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            return Bind(new ConfigDefinition(section, key), defaultValue, configDescription);
        }
        /// <summary>The value comes from the file when the file holds it; a new entry is written
        /// out when SaveOnConfigSet is on.</summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (_entries.TryGetValue(definition, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            _entries[definition] = entry;
            _order.Add(definition);
            if (_orphans.TryGetValue(definition, out var text))
            {
                _loading = true;
                try { entry.SetSerializedValue(text); } finally { _loading = false; }
                _orphans.Remove(definition);
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        internal void OnSettingChanged() { if (!_loading && SaveOnConfigSet) Save(); }

        /// <summary>Reads the file again: bound entries take its values, unknown keys are kept.</summary>
        public void Reload()
        {
            if (!File.Exists(ConfigFilePath)) return;
            string section = "";
            _loading = true;
            try
            {
                foreach (var raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                    string value = line.Substring(eq + 1).Trim();
                    if (_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                    else _orphans[def] = value;
                }
            }
            finally { _loading = false; }
        }

        /// <summary>Writes every entry, with its description, type, default and range.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            if (_owner != null) sb.Append("## Settings of ").Append(_owner.Name).Append(' ').Append(_owner.Version).Append(" (").Append(_owner.GUID).Append(")\n\n");
            var sections = new List<string>();
            foreach (var d in _order) if (!sections.Contains(d.Section)) sections.Add(d.Section);
            foreach (var d in _orphans.Keys) if (!sections.Contains(d.Section)) sections.Add(d.Section);
            foreach (var s in sections)
            {
                sb.Append('[').Append(s).Append("]\n\n");
                foreach (var d in _order)
                {
                    if (d.Section != s) continue;
                    var e = _entries[d];
                    foreach (var l in e.Description.Description.Split('\n')) if (l.Length > 0) sb.Append("## ").Append(l).Append('\n');
                    sb.Append("# Type: ").Append(e.SettingType.Name).Append('\n');
                    sb.Append("# Default: ").Append(Write(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    else if (e.SettingType.IsEnum) sb.Append("# One of: ").Append(string.Join(", ", Enum.GetNames(e.SettingType))).Append('\n');
                    sb.Append(d.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
                foreach (var kv in _orphans) if (kv.Key.Section == s) sb.Append(kv.Key.Key).Append(" = ").Append(kv.Value).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        internal static string Write(object v)
        {
            switch (v)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable x: return x.ToString(null, CultureInfo.InvariantCulture);
                default: return v.ToString();
            }
        }

        internal static object Read(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(bool)) return bool.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
