using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// The live economy kept beside the game's save: prices, satisfaction and event timers, one
    /// plain "key=value" text file per save slot. Timers are stored as seconds from now, because
    /// the segment clock restarts with every session. A missing or partial file leaves the
    /// defaults that OnGameBegin has just reset.
    /// </summary>
    public static class Persist
    {
        private const float Never = -99999f;
        private static StringBuilder _out;
        private static Dictionary<string, string> _in;

        /// <summary>The economy file of the current save slot.</summary>
        public static string FilePath { get { return Path.ChangeExtension(SaveLoad.SavePath, ".economy"); } }

        public static void Save()
        {
            try
            {
                _out = new StringBuilder();
                Walk();
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, _out.ToString());
                Log.Info("Economy state saved to " + Path.GetFileName(FilePath) + ".");
            }
            catch (Exception e) { Log.Ex("Persist.Save", e); }
            finally { _out = null; }
        }

        public static void Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    Log.Info("No saved economy for this save; prices start from base.");
                    return;
                }
                _in = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) _in[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
                Walk();
                Population.RecomputeEfficiency();
                Log.Info("Economy state restored from " + Path.GetFileName(FilePath) + " (" + _in.Count + " values).");
            }
            catch (Exception e) { Log.Ex("Persist.Load", e); }
            finally { _in = null; }
        }

        /// <summary>Writes or reads every persisted value, whichever Save or Load has set up.</summary>
        private static void Walk()
        {
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                if (c == null) continue;
                string k = c.Type + ".";
                F(k + "Price", ref c.Price);
                F(k + "TargetPrice", ref c.TargetPrice);
                F(k + "ShockMultiplier", ref c.ShockMultiplier);
                // 0 means no shock is running.
                if (c.ShockExpiry != 0f || _in != null) T(k + "ShockExpiry", ref c.ShockExpiry);
                F(k + "ProducedPerDay", ref c.ProducedPerDay);
                F(k + "ConsumedPerDay", ref c.ConsumedPerDay);
            }
            F("Satisfaction", ref Econ.Satisfaction);
            F("SatFood", ref Econ.SatFood);
            F("SatAle", ref Econ.SatAle);
            F("SatService", ref Econ.SatService);
            F("SatWage", ref Econ.SatWage);
            F("SatTax", ref Econ.SatTax);
            F("WagesPaidFraction", ref Econ.WagesPaidFraction);
            B("InUnrest", ref Econ.InUnrest);
            B("Starving", ref Econ.Starving);
            T("LastEventAt", ref Econ.LastEventAt);
            T("NextCaravanAt", ref Econ.NextCaravanAt);
            for (int i = 0; i < Events.Rules.Count; i++)
                T("Rule." + Events.Rules[i].Name, ref Events.Rules[i].LastExecuted);
        }

        private static void F(string key, ref float v)
        {
            string s;
            float read;
            if (_out != null) _out.Append(key).Append('=').Append(v.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
            else if (_in.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out read)) v = read;
        }

        private static void B(string key, ref bool v)
        {
            float f = v ? 1f : 0f;
            F(key, ref f);
            v = f != 0f;
        }

        /// <summary>A timer on the segment clock, kept as seconds from now; "never" stays never.</summary>
        private static void T(string key, ref float at)
        {
            float now = GameClock.SegmentNow;
            float rel = at <= Never ? Never : at - now;
            F(key, ref rel);
            at = rel <= Never ? Never : now + rel;
        }
    }
}
