/*
 * Binds each mod setting to a BepInEx ConfigFile through typed helpers, and each helper also
 * registers a SettingMeta record that wraps the entry with its display text, range and optional
 * gate. The records are indexed three ways: the flat All list, per-section lists and a
 * "section/key" dictionary. File must be assigned before any bind helper runs. The reset and count
 * helpers work through the registered records. Small ordering and random-range helpers let callers
 * use config-driven bounds that may be entered in either order.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace TorreNex
{
    /// <summary>
    /// Self-contained metadata for one setting: its section, key, display name, description,
    /// range and the underlying config entry, with per-setting reset support.
    /// </summary>
    public sealed class SettingMeta
    {
        public string Section;
        public string Key;
        public string Display;            // Friendly name (cfg file keeps its original key).
        public string Explain;            // Long description.
        public SettingKind Kind;
        /// <summary>
        /// Bool settings get 0..1 and enums get 0..(name count - 1); the Key and String helpers
        /// leave both at 0.
        /// </summary>
        public float Min, Max;            // Allowed range for numeric settings.
        public ConfigEntryBase Entry;     // The real BepInEx entry.
        public Type EnumType;             // For enums.
        /// <summary>
        /// Left null by the Key helper, so code reading enum names must handle a KeyCode setting
        /// that has none.
        /// </summary>
        public string[] EnumNames;        // Same.
        /// <summary>
        /// Null unless the bind helper was given a gate.
        /// </summary>
        public Func<bool> Enabled;        // Optional gate.
        public bool RequiresRestartOfWave;

        public object BoxedValue
        {
            get { return Entry.BoxedValue; }
            set { Entry.BoxedValue = value; }
        }

        public object DefaultValue { get { return Entry.DefaultValue; } }

        /// <summary>
        /// Compares the boxed current and default values with object Equals, so a null value counts
        /// as default only when the default is also null.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                object a = Entry.BoxedValue;
                object b = Entry.DefaultValue;
                if (a == null) return b == null;
                return a.Equals(b);
            }
        }

        /// <summary>
        /// Writes through the BepInEx entry but does not save; Cfg.Save must be called to persist
        /// the change.
        /// </summary>
        public void ResetToDefault()
        {
            Entry.BoxedValue = Entry.DefaultValue;
        }

        /// <summary>
        /// Filled by Register with the lowercase section, display name, key and description joined
        /// by spaces, with null parts treated as empty.
        /// </summary>
        public string SearchBlob;
    }

    /// <summary>
    /// Every setting the mod exposes lives here, grouped into named sections.
    /// </summary>
    public static class Cfg
    {
        /// <summary>
        /// Must be set before any bind helper is called; Save does nothing while it is null.
        /// </summary>
        public static ConfigFile File;

        public static readonly List<SettingMeta> All = new List<SettingMeta>();
        /// <summary>
        /// Section names in the order their first setting was registered, with no duplicates.
        /// </summary>
        public static readonly List<string> Sections = new List<string>();
        private static readonly Dictionary<string, List<SettingMeta>> _bySection = new Dictionary<string, List<SettingMeta>>();
        /// <summary>
        /// Keyed by section + "/" + key. If the same pair is registered twice, this map keeps the
        /// later record while All keeps both.
        /// </summary>
        private static readonly Dictionary<string, SettingMeta> _byKey = new Dictionary<string, SettingMeta>();

        public static List<SettingMeta> InSection(string section)
        {
            List<SettingMeta> list;
            // An unknown section yields a new empty list, so resetting it does nothing and adding
            // to it is not stored.
            return _bySection.TryGetValue(section, out list) ? list : new List<SettingMeta>();
        }

        public static SettingMeta Find(string section, string key)
        {
            SettingMeta m;
            // Returns null when no setting was registered under that section and key.
            return _byKey.TryGetValue(section + "/" + key, out m) ? m : null;
        }

        private static void Register(SettingMeta m)
        {
            m.SearchBlob = ((m.Section ?? "") + " " + (m.Display ?? "") + " " + (m.Key ?? "") + " " + (m.Explain ?? "")).ToLowerInvariant();
            All.Add(m);
            List<SettingMeta> list;
            // The first setting of a section creates its list and appends the section name to
            // Sections.
            if (!_bySection.TryGetValue(m.Section, out list)) { list = new List<SettingMeta>(); _bySection[m.Section] = list; Sections.Add(m.Section); }
            list.Add(m);
            _byKey[m.Section + "/" + m.Key] = m;
        }

        private static string Desc(string explain, string range)
        {
            // The range line is appended after a newline only when one is given.
            return string.IsNullOrEmpty(range) ? explain : explain + "\n" + range;
        }

        /* ----------------------------------------------------------------- Bind helpers */

        public static ConfigEntry<bool> B(string section, string key, bool def, string display, string explain, Func<bool> enabled = null)
        {
            // Bool entries get no acceptable-value constraint; the allowed values appear only in
            // the description.
            ConfigEntry<bool> e = File.Bind(section, key, def, new ConfigDescription(Desc(explain, "Allowed: true or false. Default: " + (def ? "true" : "false") + "."), null));
            Register(new SettingMeta { Section = section, Key = key, Display = display, Explain = explain, Kind = SettingKind.Bool, Min = 0, Max = 1, Entry = e, Enabled = enabled });
            return e;
        }

        public static ConfigEntry<int> I(string section, string key, int def, int min, int max, string display, string explain, Func<bool> enabled = null)
        {
            // The range is enforced through AcceptableValueRange; for example def 5, min 0, max 10
            // gives the text "Min: 0  |  Max: 10  |  Default: 5.".
            ConfigEntry<int> e = File.Bind(section, key, def, new ConfigDescription(Desc(explain, "Min: " + min + "  |  Max: " + max + "  |  Default: " + def + "."), new AcceptableValueRange<int>(min, max)));
            Register(new SettingMeta { Section = section, Key = key, Display = display, Explain = explain, Kind = SettingKind.Int, Min = min, Max = max, Entry = e, Enabled = enabled });
            return e;
        }

        public static ConfigEntry<float> F(string section, string key, float def, float min, float max, string display, string explain, Func<bool> enabled = null)
        {
            // Numbers are formatted with "0.###", so a bound of 0.12345 is shown as 0.123, while
            // the range check uses the exact value.
            ConfigEntry<float> e = File.Bind(section, key, def, new ConfigDescription(Desc(explain, "Min: " + min.ToString("0.###") + "  |  Max: " + max.ToString("0.###") + "  |  Default: " + def.ToString("0.###") + "."), new AcceptableValueRange<float>(min, max)));
            Register(new SettingMeta { Section = section, Key = key, Display = display, Explain = explain, Kind = SettingKind.Float, Min = min, Max = max, Entry = e, Enabled = enabled });
            return e;
        }

        public static ConfigEntry<T> E<T>(string section, string key, T def, string display, string explain, Func<bool> enabled = null) where T : struct, IConvertible
        {
            string[] names = Enum.GetNames(typeof(T));
            ConfigEntry<T> e = File.Bind(section, key, def, new ConfigDescription(Desc(explain, "Allowed: " + string.Join(", ", names) + "  |  Default: " + def.ToString() + "."), null));
            // Min and Max index the enum's names, so an enum with four names gets 0..3.
            Register(new SettingMeta { Section = section, Key = key, Display = display, Explain = explain, Kind = SettingKind.Enum, Min = 0, Max = names.Length - 1, Entry = e, EnumType = typeof(T), EnumNames = names, Enabled = enabled });
            return e;
        }

        public static ConfigEntry<KeyCode> Key(string section, string key, KeyCode def, string display, string explain, Func<bool> enabled = null)
        {
            ConfigEntry<KeyCode> e = File.Bind(section, key, def, new ConfigDescription(Desc(explain, "Allowed: any Unity KeyCode name (e.g. F7, F10, Insert, Home, BackQuote). Default: " + def + "."), null));
            // Marked as an enum kind but without names or a range.
            Register(new SettingMeta { Section = section, Key = key, Display = display, Explain = explain, Kind = SettingKind.Enum, Entry = e, EnumType = typeof(KeyCode), EnumNames = null, Enabled = enabled });
            return e;
        }

        public static ConfigEntry<string> S(string section, string key, string def, string display, string explain, Func<bool> enabled = null)
        {
            // String entries accept any text.
            ConfigEntry<string> e = File.Bind(section, key, def, new ConfigDescription(Desc(explain, "Free text. Default: \"" + def + "\"."), null));
            Register(new SettingMeta { Section = section, Key = key, Display = display, Explain = explain, Kind = SettingKind.String, Entry = e, Enabled = enabled });
            return e;
        }

        /* ----------------------------------------------------------------- reset helpers */

        public static void ResetAllToDefaults()
        {
            // Resets every registered setting in registration order without saving.
            for (int i = 0; i < All.Count; i++) All[i].ResetToDefault();
        }

        public static void ResetSectionToDefaults(string section)
        {
            List<SettingMeta> list = InSection(section);
            for (int i = 0; i < list.Count; i++) list[i].ResetToDefault();
        }

        public static int CountChangedFromDefault()
        {
            int n = 0;
            // Uses IsDefault, so a value counts as changed only when its boxed value does not
            // equal the default.
            for (int i = 0; i < All.Count; i++) if (!All[i].IsDefault) n++;
            return n;
        }

        public static void Save() { if (File != null) File.Save(); }

        /* ----------------------------------------------------- safe numeric helpers */

        public static void OrderPair(ref float lo, ref float hi)
        {
            // Swaps only when reversed; equal bounds stay as they are.
            if (lo > hi) { float t = lo; lo = hi; hi = t; }
        }

        public static void OrderPair(ref int lo, ref int hi)
        {
            if (lo > hi) { int t = lo; lo = hi; hi = t; }
        }

        /// <summary>UnityEngine.Random.Range(lo, hi) without the inverted-range assertion.</summary>
        public static float RandomRangeSafe(float lo, float hi)
        {
            OrderPair(ref lo, ref hi);
            // Nearly equal bounds return lo directly, e.g. (3, 3) gives 3.
            if (Mathf.Approximately(lo, hi)) return lo;
            return UnityEngine.Random.Range(lo, hi);
        }

        /// <summary>Inclusive integer range with the bounds put in order first.</summary>
        public static int RandomRangeSafeInt(int loInclusive, int hiInclusive)
        {
            OrderPair(ref loInclusive, ref hiInclusive);
            // Unity's integer Range excludes its upper bound, so adding 1 makes hi inclusive: (5,
            // 2) is ordered to (2, 5) and calls Range(2, 6), which yields 2 to 5.
            return UnityEngine.Random.Range(loInclusive, hiInclusive + 1);
        }
    }
}
