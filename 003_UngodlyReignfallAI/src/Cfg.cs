using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// One configurable setting registered through Cfg, with its explanation,
    /// bounds and kind so a menu can show the right control for it.
    /// </summary>
    public sealed class SettingMeta
    {
        public string Section;
        public string Key;
        public string Label;
        public string Explain;
        public SettingKind Kind;
        public ConfigEntryBase Entry;

        // Numeric bounds (only used by Int and Float kinds).
        public float MinF;
        public float MaxF;
        public float StepF;

        // Unit suffix shown after the value (e.g. "s", "m", "/s").
        public string Suffix = "";

        // Choices (only used by Enum kind).
        public string[] Choices;

        public object DefaultValue
        {
            get { return Entry != null ? Entry.DefaultValue : null; }
        }

        public bool IsDefault
        {
            get
            {
                if (Entry == null) return true;
                object a = Entry.BoxedValue;
                object b = Entry.DefaultValue;
                if (a == null || b == null) return object.Equals(a, b);
                // Compares by text rather than with == so two boxed values of the same content
                // count as equal; == on object would compare references. A value like 2.50 and its
                // default 2.5 both print as 2.5 and so match.
                return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
            }
        }

        public void ResetToDefault()
        {
            // With SaveOnConfigSet off, this change stays in memory until Save runs.
            if (Entry != null) Entry.BoxedValue = Entry.DefaultValue;
        }

        public string ValueString()
        {
            if (Entry == null) return "";
            switch (Kind)
            {
                case SettingKind.Bool:
                    // Each cast assumes Kind matches the entry's value type; a mismatch throws
                    // InvalidCastException.
                    return ((ConfigEntry<bool>)Entry).Value ? "ON" : "OFF";
                case SettingKind.Int:
                    return ((ConfigEntry<int>)Entry).Value.ToString() + Suffix;
                case SettingKind.Float:
                    float f = ((ConfigEntry<float>)Entry).Value;
                    // Same decimal ladder as Cfg.Float, so the menu shows as many digits as the
                    // file description. Step 0.05 gives 2 decimals (3.14159 shows "3.14"), step
                    // 0.5 gives 1, step 0.001 gives 3.
                    int decimals = StepF >= 1f ? 0 : StepF >= 0.1f ? 1 : StepF >= 0.01f ? 2 : 3;
                    return f.ToString("F" + decimals) + Suffix;
                default:
                    return Entry.BoxedValue != null ? Entry.BoxedValue.ToString() : "";
            }
        }
    }

    /// <summary>
    /// Config binding helpers. Every binding records its own explanation
    /// and bounds so the in-game menu needs no hardcoded knowledge.
    /// </summary>
    public static class Cfg
    {
        /// <summary>Every registered setting, in registration order.</summary>
        public static readonly List<SettingMeta> All
            = new List<SettingMeta>();

        /// <summary>Section list in first-appearance order.</summary>
        public static readonly List<string> Sections = new List<string>();

        private static readonly Dictionary<string, List<SettingMeta>> BySection
            = new Dictionary<string, List<SettingMeta>>();

        private static ConfigFile _file;

        /// <summary>The underlying BepInEx config file (set by Begin).</summary>
        public static ConfigFile File { get { return _file; } }

        public static void Begin(ConfigFile file)
        {
            _file = file;
            // Settings are persisted through an explicit Save(), so suppress
            // the automatic write-to-disk on every change.
            if (_file != null) _file.SaveOnConfigSet = false;
            // Clearing here means Begin must run before any binding; a later Begin drops every
            // earlier registration from the menu.
            All.Clear();
            Sections.Clear();
            BySection.Clear();
        }

        /// <summary>Settings in a given section (empty list if the section is unknown).</summary>
        public static List<SettingMeta> InSection(string section)
        {
            List<SettingMeta> list;
            // A known section returns the stored list itself, so a caller that changes it changes
            // the registry. An unknown section gets a fresh empty list each call.
            if (BySection.TryGetValue(section, out list)) return list;
            return new List<SettingMeta>();
        }

        private static void Register(SettingMeta m)
        {
            All.Add(m);
            // Sections keeps first-appearance order. Keys use the dictionary's default
            // case-sensitive comparer, and a null Section throws. The same setting registered
            // twice is listed twice.
            if (!BySection.ContainsKey(m.Section))
            {
                BySection[m.Section] = new List<SettingMeta>();
                Sections.Add(m.Section);
            }
            BySection[m.Section].Add(m);
        }

        /// <summary>
        /// Builds an explanation string: the human-readable description followed
        /// by the range description on its own line.
        /// </summary>
        private static string Desc(string explain, string range)
        {
            return explain + "\n" + range;
        }

        public static ConfigEntry<bool> Bool(string section, string key, bool def,
            string label, string explain)
        {
            // Begin must already have set a non-null file, or this dereference throws.
            ConfigEntry<bool> e = _file.Bind(section, key, def, Desc(explain,
                "Allowed: true or false. Default: " + (def ? "true" : "false") + "."));
            Register(new SettingMeta { Section = section, Key = key, Label = label,
                Explain = explain, Kind = SettingKind.Bool, Entry = e });
            return e;
        }

        public static ConfigEntry<int> Int(string section, string key, int def,
            int min, int max, string label, string explain, string suffix = "")
        {
            // The default is clamped into [min, max] before binding so it always passes its
            // AcceptableValueRange. With def 150 and max 100, the bound default is 100.
            if (def < min) def = min;
            if (def > max) def = max;
            ConfigEntry<int> e = _file.Bind(section, key, def, new ConfigDescription(
                Desc(explain, "Min: " + min + "  |  Max: " + max + "  |  Default: " + def + "."),
                new AcceptableValueRange<int>(min, max)));
            Register(new SettingMeta { Section = section, Key = key, Label = label,
                Explain = explain, Kind = SettingKind.Int, Entry = e, MinF = min, MaxF = max,
                StepF = 1f, Suffix = suffix });
            return e;
        }

        public static ConfigEntry<float> Float(string section, string key, float def,
            float min, float max, string label, string explain, float step = 0.01f, string suffix = "")
        {
            // Clamped for the same reason as Int, so the default never falls outside its own
            // range.
            if (def < min) def = min;
            if (def > max) def = max;
            int decimals = step >= 1f ? 0 : step >= 0.1f ? 1 : step >= 0.01f ? 2 : 3;
            ConfigEntry<float> e = _file.Bind(section, key, def, new ConfigDescription(
                Desc(explain, "Min: " + min.ToString("F" + decimals) + "  |  Max: " + max.ToString("F" + decimals) + "  |  Default: " + def.ToString("F" + decimals) + "."),
                new AcceptableValueRange<float>(min, max)));
            Register(new SettingMeta { Section = section, Key = key, Label = label,
                Explain = explain, Kind = SettingKind.Float, Entry = e, MinF = min, MaxF = max,
                StepF = step, Suffix = suffix });
            return e;
        }

        public static ConfigEntry<T> Enum<T>(string section, string key, T def,
            string label, string explain) where T : struct, IConvertible
        {
            string[] names = System.Enum.GetNames(typeof(T));
            ConfigEntry<T> e = _file.Bind(section, key, def, Desc(explain, "Allowed: " + string.Join(", ", names) + "  |  Default: " + def + "."));
            Register(new SettingMeta { Section = section, Key = key, Label = label,
                Explain = explain, Kind = SettingKind.Enum, Entry = e, Choices = names });
            return e;
        }

        /// <summary>Binds a KeyCode setting.</summary>
        public static ConfigEntry<KeyCode> Key(string section, string key, KeyCode def,
            string label, string explain)
        {
            ConfigEntry<KeyCode> e = _file.Bind(section, key, def, Desc(explain, "Allowed: any Unity KeyCode name (e.g. F9, F10, Insert, Home, BackQuote). Default: " + def + "."));
            Register(new SettingMeta { Section = section, Key = key, Label = label,
                Explain = explain, Kind = SettingKind.Key, Entry = e });
            return e;
        }

        /// <summary>How many settings currently differ from their default.</summary>
        public static int CountChangedFromDefault()
        {
            int n = 0;
            for (int i = 0; i < All.Count; i++) if (!All[i].IsDefault) n++;
            return n;
        }

        /// <summary>Resets every setting back to its default value (call Save afterwards).</summary>
        public static void ResetAllToDefault()
        {
            for (int i = 0; i < All.Count; i++) All[i].ResetToDefault();
        }

        /// <summary>Resets one section only.</summary>
        public static void ResetSectionToDefault(string section)
        {
            List<SettingMeta> list = InSection(section);
            for (int i = 0; i < list.Count; i++) list[i].ResetToDefault();
        }

        public static void Save()
        {
            // Failures are logged and swallowed, so a failed write leaves the in-memory values
            // unchanged.
            try { if (_file != null) _file.Save(); }
            catch (Exception ex) { Log.Ex("Cfg.Save", ex); }
        }

        /// <summary>
        /// Re-reads the config file from disk.
        /// </summary>
        public static void Reload()
        {
            // Reload replaces in-memory values with the file's contents, which discards changes
            // made since the last Save.
            try { if (_file != null) _file.Reload(); }
            catch (Exception ex) { Log.Ex("Cfg.Reload", ex); }
        }
    }
}
