using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyLivingEconomy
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
                if (Entry == null)
                {
                    return true;
                }

                object a = Entry.BoxedValue;
                object b = Entry.DefaultValue;
                if (a == null || b == null)
                {
                    return object.Equals(a, b);
                }

                // Compares by text rather than with == so two boxed values of the same content
                // count as equal; == on object would compare references.
                return string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal);
            }
        }

        public void ResetToDefault()
        {
            // With SaveOnConfigSet off, this change stays in memory until Save runs.
            if (Entry != null)
            {
                Entry.BoxedValue = Entry.DefaultValue;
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
        public static readonly List<SettingMeta> All = new List<SettingMeta>();

        /// <summary>Section list in first-appearance order.</summary>
        public static readonly List<string> Sections = new List<string>();

        private static readonly Dictionary<string, List<SettingMeta>> BySection = new Dictionary<string, List<SettingMeta>>();

        private static ConfigFile _file;

        public static void Begin(ConfigFile file)
        {
            _file = file;
            // Settings are persisted through an explicit Save(), so the automatic write to disk
            // on every change is suppressed.
            if (_file != null)
            {
                _file.SaveOnConfigSet = false;
            }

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
            if (BySection.TryGetValue(section, out list))
            {
                return list;
            }
            return new List<SettingMeta>();
        }

        private static void Register(SettingMeta m)
        {
            All.Add(m);
            // Sections keeps first-appearance order.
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
            // AcceptableValueRange.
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
            // Same decimal ladder as the menu: step 0.05 gives 2 decimals, 0.5 gives 1, 0.001 gives 3.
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
            for (int i = 0; i < All.Count; i++)
            {
                if (!All[i].IsDefault) n++;
            }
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
            try
            {
                if (_file != null) _file.Save();
            }
            catch (Exception ex)
            {
                Log.Ex("Cfg.Save", ex);
            }
        }

        /// <summary>Re-reads the config file from disk, discarding changes made since the last Save.</summary>
        public static void Reload()
        {
            try
            {
                if (_file != null) _file.Reload();
            }
            catch (Exception ex)
            {
                Log.Ex("Cfg.Reload", ex);
            }
        }
    }
}
