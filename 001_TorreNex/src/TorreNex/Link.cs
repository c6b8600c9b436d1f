/*
 * Shares one dictionary across the whole process, stored as AppDomain data under a fixed key, so
 * separately loaded mods can exchange heartbeats, values and pause requests. Link reads and writes
 * that table. A participant counts as present only while its heartbeat stamp is under five seconds
 * old. LinkBridge.Tick runs at most twice a second: it publishes this mod's wave state and turns
 * partner values for AI morale and town satisfaction into BudgetFactor. BudgetFactor is kept
 * within one plus or minus the configured cap. Pause voting keeps the game paused while any
 * participant has asked for a pause within the last second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace TorreNex
{
    public static class Link
    {
        public const string HubKey = "JalvaRix.Reignfall.Link.v1";

        public const string Me   = "wave";
        public const string Ai   = "ai";
        public const string Waves = "wave";
        public const string Econ = "econ";

        private const float BeatTimeout = 5.0f;
        private const float WantTimeout = 1.0f;

        /// <summary>
        /// The table is fetched lazily from AppDomain data, so every assembly that uses the same
        /// key gets the same instance. If none exists yet, one is created and registered. If that
        /// fails, a private table is used, which other mods cannot see.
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
                        _hub = AppDomain.CurrentDomain.GetData(HubKey) as Dictionary<string, object>;
                        if (_hub == null) { _hub = new Dictionary<string, object>(); AppDomain.CurrentDomain.SetData(HubKey, _hub); }
                    }
                    catch (Exception e) { Log.Ex("Link.Hub", e); _hub = new Dictionary<string, object>(); }
                }
                return _hub;
            }
        }

        /// <summary>
        /// Real time keeps advancing while the game's time scale is paused, so heartbeats and
        /// timeouts still expire during a pause.
        /// </summary>
        private static float Now { get { return Time.realtimeSinceStartup; } }

        public static void Beat() { Hub[Me + ".hb"] = Now; }

        public static bool Present(string mod)
        {
            object v;
            if (!Hub.TryGetValue(mod + ".hb", out v) || !(v is float)) return false;
            // Example: a stamp of 100.0 still counts as present at 104.9 but no longer counts at
            // 105.0. A missing entry or a non-float entry counts as absent.
            return (Now - (float)v) < BeatTimeout;
        }

        public static void Put(string key, float v) { Hub[key] = v; }
        public static void Put(string key, int v)   { Hub[key] = v; }
        public static void Put(string key, bool v)  { Hub[key] = v; }
        /// <summary>
        /// Null is stored as an empty string, so readers never get null back.
        /// </summary>
        public static void Put(string key, string v){ Hub[key] = v ?? string.Empty; }

        public static float GetF(string key, float def)
        {
            // Accepts float, int or double. A missing key or any other type gives def.
            object v; if (!Hub.TryGetValue(key, out v)) return def;
            if (v is float)  return (float)v;
            if (v is int)    return (int)v;
            if (v is double) return (float)(double)v;
            return def;
        }
        /// <summary>
        /// A stored float is truncated toward zero, for example 2.9f gives 2.
        /// </summary>
        public static int    GetI(string key, int def)   { object v; return Hub.TryGetValue(key, out v) ? (v is int ? (int)v : (v is float ? (int)(float)v : def)) : def; }
        public static bool   GetB(string key, bool def)  { object v; return Hub.TryGetValue(key, out v) ? (v is bool ? (bool)v : def) : def; }

        /// <summary>
        /// Reads the key "mod.key", for example "ai.defenderMorale". It returns neutral if that mod
        /// is absent or the value is NaN or infinite.
        /// </summary>
        public static float Partner(string mod, string key, float neutral)
        {
            if (!Present(mod)) return neutral;
            float v = GetF(mod + "." + key, neutral);
            return (float.IsNaN(v) || float.IsInfinity(v)) ? neutral : v;
        }

        public static bool PartnerB(string mod, string key, bool neutral)
        {
            if (!Present(mod)) return neutral;
            return GetB(mod + "." + key, neutral);
        }

        // ---- pause voting ----

        public static void UpdatePause(bool wantPausedNow)
        {
            try
            {
                if (wantPausedNow) Hub["pause.want." + Me] = Now;

                bool anyWants = false;
                // Any participant's "pause.want." entry holding a float stamp younger than one
                // second keeps the pause on.
                foreach (var kv in Hub)
                {
                    if (!kv.Key.StartsWith("pause.want.", StringComparison.Ordinal)) continue;
                    if (kv.Value is float && (Now - (float)kv.Value) < WantTimeout) { anyWants = true; break; }
                }

                var tm = TimeManager.instance;
                if (tm == null) return;
                // "pause.held" records that the table set devPause itself. That way a pause
                // started elsewhere is never cleared here.
                bool heldByHub = GetB("pause.held", false);

                if (anyWants)
                {
                    // Only a pause the table sets itself is marked as held.
                    if (!tm.devPause) { tm.devPause = true; Hub["pause.held"] = true; }
                }
                else if (heldByHub)
                {
                    tm.devPause = false;
                    Hub["pause.held"] = false;
                }
            }
            catch (Exception e) { Log.Ex("Link.UpdatePause", e); }
        }

        public static void ReleasePause()
        {
            try
            {
                // A stamp of zero makes this participant's request stale at once, instead of after
                // the one-second timeout.
                Hub["pause.want." + Me] = 0f;
                UpdatePause(false);
            }
            catch (Exception e) { Log.Ex("Link.ReleasePause", e); }
        }
    }

    public static class LinkBridge
    {
        public static float BudgetFactor = 1.0f;
        public static string LastReason = "standalone";

        /// <summary>
        /// The method is looked up by name through AccessTools and bound once, when the type is
        /// initialised.
        /// </summary>
        private static readonly Func<InvasionManager, bool> IsBossWave =
            AccessTools.MethodDelegate<Func<InvasionManager, bool>>(
                AccessTools.Method(typeof(InvasionManager), "IsBossWave"));

        private static float _next;

        public static void Tick()
        {
            float now = Time.realtimeSinceStartup;
            // Throttles the work to one pass per half second of real time.
            if (now < _next) return;
            _next = now + 0.5f;

            try
            {
                // The heartbeat is sent if either setting is on, so partners see this mod even
                // when it only listens or only publishes.
                if (C.LinkEnable.Value || C.LinkPublish.Value) Link.Beat();

                var wm = InvasionManager.instance;
                if (C.LinkPublish.Value && wm != null)
                {
                    Link.Put(Link.Waves + ".director", AdaptiveDirector.Scalar);
                    Link.Put(Link.Waves + ".number", wm.currentWave);
                    Link.Put(Link.Waves + ".inProgress", wm.attackInProgress);
                    bool boss = false;
                    // If the call throws, the wave is reported as not a boss wave.
                    try { boss = IsBossWave(wm); } catch (Exception) { boss = false; }
                    Link.Put(Link.Waves + ".isBoss", boss);
                    Link.Put(Link.Waves + ".version", Plugin.Version);
                }

                float f = 1.0f;
                string why = "standalone";
                if (C.LinkEnable.Value)
                {
                    float cap = C.LinkMaxEffect.Value;

                    if (Link.Present(Link.Ai))
                    {
                        float morale = Link.Partner(Link.Ai, "defenderMorale", 0.75f);
                        // Example: morale 0.95, LinkAiToWaves 1, cap 0.3 gives (0.2 × 2) × 1 × 0.3
                        // = 0.12, so f becomes 1.12.
                        f += Mathf.Clamp((morale - 0.75f) * 2f, -1f, 1f) * C.LinkAiToWaves.Value * cap;
                        why = "AI army morale " + morale.ToString("F2");
                    }

                    if (Link.Present(Link.Econ))
                    {
                        float sat = Link.Partner(Link.Econ, "satisfaction", 0.5f);
                        float v = Mathf.Clamp((sat - 0.5f) * 2f, -1f, 1f);
                        // Starvation limits the town term to at most -0.5, whatever the
                        // satisfaction value.
                        if (Link.PartnerB(Link.Econ, "starving", false)) v = Mathf.Min(v, -0.5f);
                        f += v * C.LinkEconToWaves.Value * cap;
                        why = (why == "standalone" ? string.Empty : why + ", ") + "town mood " + sat.ToString("F2");
                    }

                    // Example: with cap 0.3, f stays within 0.7 to 1.3.
                    f = Mathf.Clamp(f, 1f - cap, 1f + cap);
                }
                // When LinkEnable is off, the factor goes back to 1 and the reason to
                // "standalone". If an exception is thrown earlier, the previous values stay
                // unchanged.
                BudgetFactor = f;
                LastReason = why;
            }
            catch (Exception e) { Log.Ex("LinkBridge.Tick", e); }
        }
    }
}
