/*
 * A BepInEx plugin wires the mod into the game. Awake builds the config, applies the patches in
 * Patches through Harmony, and installs the game clock and the settings GUI. Update and OnGUI
 * forward each frame to the GUI, runtime housekeeping and the link tick, each inside its own try
 * so one failure does not stop the others. OnDestroy stops the wave engine, releases the link
 * pause, restores the squad cap and removes the patches. Runtime keeps the captured game squad cap
 * and reapplies the override about once a second.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace TorreNex
{
    /// <summary>
    /// TorreNex — plugin entry point: builds the settings,
    /// applies the Harmony patches, installs the game clock and the settings GUI,
    /// and drives the per-frame housekeeping.
    /// </summary>
    [BepInPlugin(Guid, Title, Version)]
    [BepInProcess("Reignfall.exe")]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.jalvarix.torrenex";
        public const string Title = "TorreNex";
        public const string Version = "1.1.0";
        public const string Author = "JalvaRix (MelvaTec)";

        /// <summary>
        /// Set first in Awake so other code can reach the running plugin.
        /// </summary>
        public static Plugin Instance;

        private Harmony _harmony;

        void Awake()
        {
            Instance = this;
            // The logger is handed to Log before anything else so that config and patch failures
            // can be logged.
            Log.Src = Logger;
            try
            {
                C.Build(Config);
                Log.Info(Title + " v" + Version + " by " + Author);
                Log.Info("Registered " + Cfg.All.Count + " settings across " + Cfg.Sections.Count + " sections.");
            }
            catch (Exception e) { Log.Ex("Config build", e); return; }
            try
            {
                _harmony = new Harmony(Guid);
                _harmony.PatchAll(typeof(Patches));
                int patchedMethods = 0;
                // The patched methods are counted only for the log line.
                foreach (MethodBase m in _harmony.GetPatchedMethods()) patchedMethods++;
                Log.Info("Harmony patches applied (" + patchedMethods + " method(s)).");
            }
            catch (Exception e) { Log.Ex("Harmony PatchAll", e); }

            // Install is called here and again when the invasion manager singleton wakes.
            try { GameClock.Install(); } catch (Exception e) { Log.Ex("MEC install", e); }
            try { GuiController.Init(); } catch (Exception e) { Log.Ex("GUI init", e); }
        }

        // ---- per-frame: GUI + housekeeping ----
        void Update()
        {
            try { GuiController.Tick(); } catch (Exception e) { Log.Ex("GuiController.Tick", e); }
            try { Runtime.Tick(); } catch (Exception e) { Log.Ex("Runtime.Tick", e); }
            try { LinkBridge.Tick(); } catch (Exception e) { Log.Ex("LinkBridge.Tick", e); }
        }

        void OnGUI()
        {
            try { GuiController.Draw(); } catch (Exception e) { Log.Ex("GuiController.Draw", e); }
        }

        void OnDestroy()
        {
            try
            {
                WaveEngine.StopAll();
                Link.ReleasePause();
                Runtime.RestoreSquadCap();
                if (_harmony != null) _harmony.UnpatchSelf();
            }
            catch (Exception e) { Log.Ex("Plugin.OnDestroy", e); }
        }
    }

    /// <summary>
    /// Housekeeping applied on a lazy tick (about once per second):
    ///  - maxActiveSquads live link. Base value is captured the first time the
    ///    game gives us one and the override is re-applied every tick.
    /// </summary>
    public static class Runtime
    {
        /// <summary>
        /// A value of -1 means no game value has been captured yet; the first capture is kept for
        /// restoring later.
        /// </summary>
        static int _originalSquadCap = -1;
        static int _appliedCap = -1;
        static float _nextHousekeeping;

        public static int OriginalSquadCap { get { return _originalSquadCap; } }
        public static int AppliedSquadCap { get { return _appliedCap; } }

        public static bool IsBossWave(InvasionManager im)
        {
            if (im == null) return false;
            // A cadence of 3 is the fallback when the mod or boss rules are off.
            int every = 3;
            if (C.MasterEnable.Value && C.EnableBossRules.Value)
                every = im.endlessMode ? C.EndlessBossEveryN.Value : C.BossEveryNWaves.Value;
            if (every <= 0) return false;
            return im.currentWave > 0 && (im.currentWave % every) == 0;
        }

        public static void ApplySquadCapOverride()
        {
            var em = EntityManager.instance;
            if (em == null) return;
            // The cap is captured only once, so later calls never overwrite the base with an
            // already overridden value.
            if (_originalSquadCap < 0) _originalSquadCap = em.maxActiveSquads;
            int cap = _originalSquadCap;
            // With an original of 8, an override of 0 and an endless bonus of 4, the cap is 8 + 4
            // = 12; an override of 10 gives 14. With the master switch off, the original value is
            // used.
            if (C.MasterEnable.Value)
            {
                int forced = C.MaxActiveSquadsOverride.Value;
                if (forced > 0) cap = forced;
                var im = InvasionManager.instance;
                if (im != null && im.endlessMode)
                    cap += Mathf.Max(0, C.EndlessSquadCapBonus.Value);
            }
            cap = Mathf.Max(1, cap);
            // The cap is written only when it changes, so the per-second tick does not log every
            // time.
            if (em.maxActiveSquads != cap)
            {
                em.maxActiveSquads = cap;
                _appliedCap = cap;
                Log.Verbose("Active squad limit set to " + cap + " (game default was " + _originalSquadCap + ").");
            }
        }

        /// <summary>
        /// Restores the game's original cap.
        /// </summary>
        public static void RestoreSquadCap()
        {
            var em = EntityManager.instance;
            if (em == null || _originalSquadCap < 0) return;
            em.maxActiveSquads = _originalSquadCap;
            // Setting -1 marks that no override is currently applied.
            _appliedCap = -1;
        }

        public static void Tick()
        {
            // Real time is used so the throttle keeps working while game time is paused or scaled.
            if (Time.realtimeSinceStartup < _nextHousekeeping) return;
            _nextHousekeeping = Time.realtimeSinceStartup + 1f;
            ApplySquadCapOverride();
            // The squad cap is reapplied even when the mod is off, which puts the original cap
            // back; live clock settings are applied only while the mod is enabled.
            if (!C.MasterEnable.Value) return;
            GameClock.ApplyLiveSettings();
        }
    }
}
