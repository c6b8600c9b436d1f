/*
 * Shares one string-keyed dictionary through the AppDomain data slot so that separately loaded
 * mods can exchange values. Each mod writes a heartbeat under "<mod>.hb" holding
 * Time.realtimeSinceStartup. Partner reads go through Present, so values from a mod that has been
 * silent for 5 seconds fall back to a neutral default. Pause coordination keeps one
 * "pause.want.<mod>" timestamp per mod plus a shared "pause.held" flag. LinkBridge.Tick runs at
 * most twice a second: it beats, publishes the econ.* values, and turns the partners' battle state
 * into SatisfactionOffset and a LastReason text.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// The shared cross-mod hub: a dictionary kept in the AppDomain so that
    /// partner mods can publish values, heartbeats and pause requests.
    /// </summary>
    public static class Link
    {
        /// <summary>
        /// Any code in the same AppDomain that reads the data slot under this exact key gets the
        /// same dictionary instance.
        /// </summary>
        public const string HubKey = "JalvaRix.Reignfall.Link.v1";
        public const string Me = "econ";
        public const string Ai = "ai";
        public const string Waves = "wave";
        public const string Econ = "econ";
        /// <summary>
        /// Both timeouts are in seconds of Time.realtimeSinceStartup, which keeps advancing while
        /// the game is paused or time-scaled, so heartbeats and pause requests still expire during
        /// a pause.
        /// </summary>
        private const float BeatTimeout = 5f;
        private const float WantTimeout = 1f;

        private static Dictionary<string, object> _hub;

        public static Dictionary<string, object> Hub
        {
            get
            {
                // The hub is resolved once and then cached. If the slot holds some other type, the
                // cast yields null and a fresh dictionary replaces it in the slot. On any
                // exception the hub falls back to a local dictionary that no other mod can see.
                if (_hub == null)
                {
                    try
                    {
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
                        _hub = new Dictionary<string, object>();
                    }
                }
                return _hub;
            }
        }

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
            // Only a boxed float counts as a heartbeat. Example: a beat at 100.0 is still present
            // at 104.9 but absent from 105.0, because the check is strictly under 5 seconds.
            if (!Hub.TryGetValue(mod + ".hb", out v) || !(v is float)) return false;
            return Now - (float)v < BeatTimeout;
        }

        public static void Put(string key, float v) { Hub[key] = v; }
        public static void Put(string key, int v) { Hub[key] = v; }
        public static void Put(string key, bool v) { Hub[key] = v; }
        /// <summary>
        /// A null string is stored as empty, so readers never get a null from this overload.
        /// </summary>
        public static void Put(string key, string v) { Hub[key] = v ?? ""; }

        /// <summary>
        /// The readers convert only the listed boxed types and return the default for a missing key
        /// or any other type. GetI truncates floats toward zero, so 2.9 reads as 2.
        /// </summary>
        public static float GetF(string key, float def)
        {
            object v;
            if (!Hub.TryGetValue(key, out v)) return def;
            if (v is float) return (float)v;
            if (v is int) return (int)v;
            if (v is double) return (float)(double)v;
            return def;
        }

        public static int GetI(string key, int def)
        {
            object v;
            if (!Hub.TryGetValue(key, out v)) return def;
            if (v is int) return (int)v;
            if (v is float) return (int)(float)v;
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
            // Values are used only from a partner with a fresh heartbeat, so a stale entry left by
            // a mod that stopped beating reads as neutral. NaN and infinities also become neutral.
            if (!Present(mod)) return neutral;
            float v = GetF(mod + "." + key, neutral);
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
                // This mod's own request is stamped before the scan so that it counts on the same
                // call. The scan stops at the first request that is under one second old.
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

                // Without a TimeManager instance the request is still recorded, but the pause
                // state does not change.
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
                    // The held pause is lifted only once no request is fresh, which is up to one
                    // second after the last request was stamped.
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
                // Stamping 0 instead of removing the key makes this mod's request stale once
                // realtime passes one second. The following UpdatePause(false) then lifts a held
                // pause unless another mod's request is still fresh.
                Hub["pause.want." + Me] = 0f;
                UpdatePause(false);
            }
            catch (System.Exception e) { Log.Ex("Link.ReleasePause", e); }
        }
    }

    /// <summary>
    /// Announces this mod on the shared hub, publishes the economy's state,
    /// and turns the partner mods' battle state into the
    /// <see cref="LinkBridge.SatisfactionOffset"/>.
    /// </summary>
    public static class LinkBridge
    {
        /// <summary>
        /// _next holds the realtime of the next allowed tick; because it starts at 0, the first
        /// call runs.
        /// </summary>
        static float _next;
        public static float SatisfactionOffset;
        public static string LastReason = "standalone";
        /// <summary>
        /// These flags are never cleared, so each partner is logged at most once per session, even
        /// if it drops out and returns.
        /// </summary>
        static bool _sawWave;
        static bool _sawAi;

        public static void Tick()
        {
            float now = Time.realtimeSinceStartup;
            if (now < _next) return;
            _next = now + 0.5f; // the hub is read twice a second

            try
            {
                // A heartbeat is sent when either setting is on, so partners can see this mod even
                // when it only publishes or only reads.
                if (C.LinkEnable.Value || C.LinkPublish.Value) Link.Beat();
                if (C.LinkPublish.Value)
                {
                    Link.Put("econ.satisfaction", Econ.Satisfaction);
                    Link.Put("econ.starving", Econ.Starving);
                    Link.Put("econ.unrest", Econ.InUnrest);
                    Link.Put("econ.efficiency", Econ.Efficiency);
                    Link.Put("econ.population", Econ.Population);
                    Link.Put("econ.netGold", Econ.NetGoldPerDay);
                    Link.Put("econ.version", "1.1.1");
                }
                ReportPartners();

                // With C.LinkEnable.Value off, the offset stays 0 and the reason stays standalone,
                // even while publishing.
                float offset = 0f;
                string why = "standalone";
                if (C.LinkEnable.Value)
                {
                    float max = C.LinkMaxEffect.Value;
                    bool battle = Link.PartnerB("wave", "inProgress", false) ||
                                  Link.Partner("ai", "attackerStrength", 0f) > 0f;
                    if (battle)
                    {
                        why = "battle";
                        if (Link.Present("ai"))
                        {
                            float p = Link.Partner("ai", "pressure", 0.5f);
                            // Pressure maps linearly to a mood shift, and 0.5 gives none. Example
                            // with weight 1 and max 0.2: p = 0.8 gives (0.5 - 0.8) * 2 = -0.6, so
                            // -0.12; p = 0 gives +1, so +0.2.
                            offset += Mathf.Clamp((0.5f - p) * 2f, -1f, 1f) * C.LinkAiToMood.Value * max;
                            why = "battle, enemy share of the field " + (p * 100f).ToString("F0") + "%";
                        }
                        if (Link.PartnerB("wave", "isBoss", false))
                        {
                            offset -= 0.5f * C.LinkWavesToMood.Value * max;
                            why += ", boss assault";
                        }
                    }
                    else why = "peace (no influence)";
                    // The sum is clamped to plus or minus max. Example: p = 1 plus a boss wave,
                    // with both weights 1 and max 0.2, sums to -0.3 and is cut to -0.2.
                    offset = Mathf.Clamp(offset, -max, max);
                }
                // These fields are written only after the whole calculation succeeds. On an
                // exception they keep their previous values until the retry half a second later.
                SatisfactionOffset = offset;
                LastReason = why;
            }
            catch (System.Exception e) { Log.Ex("LinkBridge.Tick", e); }
        }

        static void ReportPartners()
        {
            // Said once each, so the player can confirm the link works
            // without waiting for an attack.
            if (!_sawWave && Link.Present("wave"))
            { _sawWave = true; Log.Info("Cross-mod link: TorreNex detected."); }
            if (!_sawAi && Link.Present("ai"))
            { _sawAi = true; Log.Info("Cross-mod link: Ungodly Reignfall AI detected."); }
        }
    }
}
