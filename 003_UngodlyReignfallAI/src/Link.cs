/*
 * Shares one dictionary across the whole AppDomain under a fixed key, so every assembly that reads
 * that key sees the same object. This mod writes its heartbeat, values and pause requests into it,
 * and reads a partner's values only while that partner's heartbeat is fresh, otherwise falling
 * back to a neutral value. A pause request is a real-time stamp under a "pause.want." key.
 * UpdatePause sets the game's devPause while any such stamp is under a second old. It clears
 * devPause only when "pause.held" shows the hub set it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// The shared cross-mod hub: a dictionary kept in the AppDomain so that
    /// partner mods can publish values, heartbeats and pause requests.
    /// </summary>
    public static class Link
    {
        public const string HubKey = "JalvaRix.Reignfall.Link.v1";
        public const string Me = "ai";
        private const float BeatTimeout = 5f;
        private const float WantTimeout = 1f;

        /// <summary>
        /// Filled on the first Hub access and reused afterwards.
        /// </summary>
        private static Dictionary<string, object> _hub;

        public static Dictionary<string, object> Hub
        {
            get
            {
                if (_hub == null)
                {
                    try
                    {
                        // If another assembly stored something under HubKey that is not this exact
                        // dictionary type, the cast yields null and a new dictionary overwrites it
                        // in the domain.
                        _hub = System.AppDomain.CurrentDomain.GetData(HubKey) as Dictionary<string, object>;
                        if (_hub == null)
                        {
                            _hub = new Dictionary<string, object>();
                            System.AppDomain.CurrentDomain.SetData(HubKey, _hub);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Log.Ex("Link.Hub", e);
                        // On failure a private dictionary is used, so nothing is shared, but
                        // callers still work and the lookup is not retried.
                        _hub = new Dictionary<string, object>();
                    }
                }
                return _hub;
            }
        }

        /// <summary>
        /// Real time, not game time, so heartbeats and requests keep ageing while the game is
        /// paused.
        /// </summary>
        private static float Now
        {
            get { return Time.realtimeSinceStartup; }
        }

        public static void Beat()
        {
            Hub[Me + ".hb"] = Now;
        }

        public static bool Present(string mod)
        {
            object v;
            if (!Hub.TryGetValue(mod + ".hb", out v) || !(v is float)) return false;
            // A mod counts as present only if its heartbeat is a float under 5 seconds old.
            return Now - (float)v < BeatTimeout;
        }

        public static void Put(string key, float v) { Hub[key] = v; }
        public static void Put(string key, int v) { Hub[key] = v; }
        public static void Put(string key, string v) { Hub[key] = v ?? ""; }

        public static float GetF(string key, float def)
        {
            object v;
            if (!Hub.TryGetValue(key, out v)) return def;
            if (v is float) return (float)v;
            // An int 3 reads as 3f; any type other than float, int or double gives def.
            if (v is int) return (int)v;
            if (v is double) return (float)(double)v;
            return def;
        }

        public static bool GetB(string key, bool def)
        {
            object v;
            if (!Hub.TryGetValue(key, out v)) return def;
            if (v is bool) return (bool)v;
            return def;
        }

        public static float Partner(string mod, string key, float neutral)
        {
            if (!Present(mod)) return neutral;
            float v = GetF(mod + "." + key, neutral);
            // NaN and infinity fall back to neutral.
            return float.IsNaN(v) || float.IsInfinity(v) ? neutral : v;
        }

        public static bool PartnerB(string mod, string key, bool neutral)
        {
            if (!Present(mod)) return neutral;
            return GetB(mod + "." + key, neutral);
        }

        /// <summary>Pauses the game while any mod has asked for a pause within
        /// the last second, and lifts only a pause the hub itself holds.</summary>
        public static void UpdatePause(bool wantPausedNow)
        {
            try
            {
                // A request lasts WantTimeout, so the caller must keep passing true to hold the
                // pause: a stamp at 10.0 still counts at 10.9 and lapses at 11.0.
                if (wantPausedNow) Hub["pause.want." + Me] = Now;

                bool anyWant = false;
                foreach (KeyValuePair<string, object> kv in Hub)
                {
                    if (!kv.Key.StartsWith("pause.want.", System.StringComparison.Ordinal)) continue;
                    if (kv.Value is float && Now - (float)kv.Value < WantTimeout)
                    {
                        anyWant = true;
                        break;
                    }
                }

                // Without a TimeManager nothing is paused or released, though the stamp above is
                // still recorded.
                TimeManager tm = TimeManager.instance;
                if (tm == null) return;

                bool held = GetB("pause.held", false);
                if (anyWant)
                {
                    // Only a pause the hub sets itself is marked as held.
                    if (!tm.devPause) { tm.devPause = true; Hub["pause.held"] = true; }
                }
                else if (held)
                {
                    // If devPause was already on before any request, held stays false and the
                    // pause is left alone.
                    tm.devPause = false;
                    Hub["pause.held"] = false;
                }
            }
            catch (System.Exception e) { Log.Ex("Link.UpdatePause", e); }
        }

        public static void ReleasePause()
        {
            try
            {
                // A zero stamp makes this request stale once real time passes one second, so
                // UpdatePause lifts a held pause unless another request is fresh.
                Hub["pause.want." + Me] = 0f;
                UpdatePause(false);
            }
            catch (System.Exception e) { Log.Ex("Link.ReleasePause", e); }
        }
    }
}
