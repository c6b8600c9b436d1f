/*
 * Harmony prefixes and postfixes hook the invasion manager, characters and squads so that the
 * mod's settings drive several things: boss cadence, stage, end wave, force composition,
 * placement, reinforcements, the delay between waves, boss choice and enemy health. Each prefix
 * returns false to replace the game method after writing __result or manager fields, and returns
 * true to let the game method run when a feature toggle is off or an exception is caught.
 * Lifecycle postfixes on Awake, Reset and VictoryToEndlessMode reset wave state and reapply the
 * squad cap. The EndAttack postfix stops the wave engine and sets the next wave timer. The
 * character and squad health hooks share one multiplier built by HealthMultiplier.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace TorreNex
{
    /// <summary>
    /// Every Harmony patch in one place. All prefixes/postfixes are guarded:
    /// on any exception a prefix lets the ORIGINAL game method run and the rest
    /// of the mod keeps going.
    /// </summary>
    [HarmonyPatch]
    public static class Patches
    {
        /// <summary>True only when patching should affect the game at all.</summary>
        static bool Active => C.MasterEnable != null && C.MasterEnable.Value;

        // ---- lifecycle -------------------------------------------------

        [HarmonyPatch(typeof(InvasionManager), "Awake")]
        [HarmonyPostfix]
        public static void InvasionManager_Awake(InvasionManager __instance)
        {
            try
            {
                // Awake can run on instances other than the registered singleton, and those
                // instances are ignored so the clock and wave state are set up once per real
                // manager.
                if (InvasionManager.instance != __instance) return; // not the singleton
                GameClock.Install();
                WaveEngine.ResetState();
                Runtime.ApplySquadCapOverride();
                Log.Info("InvasionManager ready — enhanced wave systems attached.");
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.Awake", e); }
        }

        [HarmonyPatch(typeof(InvasionManager), "Reset")]
        [HarmonyPostfix]
        public static void InvasionManager_Reset()
        {
            try
            {
                WaveEngine.ResetState();
                // Adaptive director history survives a reset unless this setting asks for it to be
                // cleared.
                if (C.DirResetOnNewGame.Value) AdaptiveDirector.Reset();
                // Whatever the wave engine is running is stopped on reset only when this setting
                // is on.
                if (C.MecKillOnReset.Value) WaveEngine.StopAll();
                Runtime.ApplySquadCapOverride();
                Log.Info("Invasion reset — mod state cleared.");
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.Reset", e); }
        }

        [HarmonyPatch(typeof(InvasionManager), "VictoryToEndlessMode")]
        [HarmonyPostfix]
        public static void InvasionManager_ToEndless(InvasionManager __instance)
        {
            try
            {
                Runtime.ApplySquadCapOverride();   // endless can use a different cap
                Log.Info("Endless mode engaged — squad cap now " + WaveEngine.ActiveSquadCap(__instance) + ".");
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.VictoryToEndlessMode", e); }
        }

        // ---- directing: boss cadence / stage / end-wave ---------------

        [HarmonyPatch(typeof(InvasionManager), "IsBossWave")]
        [HarmonyPrefix]
        public static bool InvasionManager_IsBossWave(InvasionManager __instance, ref bool __result)
        {
            try
            {
                if (!Active || !C.EnableBossRules.Value) return true;
                // Bosses come every N waves, with a separate N for endless mode. With N = 5, waves
                // 5, 10 and 15 are boss waves, and wave 0 never counts. An N of zero or less turns
                // boss waves off while still skipping the game's own check.
                int every = __instance.endlessMode ? C.EndlessBossEveryN.Value : C.BossEveryNWaves.Value;
                if (every <= 0) { __result = false; return false; }
                int w = __instance.currentWave;
                __result = w > 0 && (w % every) == 0;
                return false;
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.IsBossWave", e); return true; }
        }

        [HarmonyPatch(typeof(InvasionManager), "currentStage", MethodType.Getter)]
        [HarmonyPrefix]
        public static bool InvasionManager_CurrentStage(InvasionManager __instance, ref int __result)
        {
            try
            {
                if (!Active || !C.EnableBossRules.Value) return true;
                int divisor = Mathf.Max(1, C.StageDivisor.Value);
                // Stage is the wave divided by the divisor, rounded down, with the divisor clamped
                // to at least 1. For wave 7 and divisor 3, 7 / 3 = 2.33, so the stage is 2.
                __result = Mathf.FloorToInt((float)__instance.currentWave / divisor);
                return false;
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.get_currentStage", e); return true; }
        }

        [HarmonyPatch(typeof(InvasionManager), "endWave", MethodType.Getter)]
        [HarmonyPrefix]
        public static bool InvasionManager_EndWave(ref int __result)
        {
            try
            {
                if (!Active || !C.EnablePacing.Value) return true;
                // The end wave is forced to the configured value and is never below 1.
                __result = Mathf.Max(1, C.EndWaveOverride.Value);
                return false;
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.get_endWave", e); return true; }
        }

        [HarmonyPatch(typeof(InvasionManager), "GenerateInvasionForce")]
        [HarmonyPrefix]
        public static bool InvasionManager_GenerateForce(InvasionManager __instance, ref List<Squad> __result)
        {
            try
            {
                if (!Active || !C.EnableComposition.Value) return true;
                if (C.Composition.Value == CompositionMode.Vanilla) return true;
                if (Global.instance == null || Global.instance.characters == null) return true;

                // Runtime.IsBossWave uses the same rule as the IsBossWave prefix while boss rules
                // are on, so the composition and the patched check agree.
                bool boss = Runtime.IsBossWave(__instance);
                var force = Composition.BuildForce(__instance.currentWave, __instance.difficulty,
                    __instance.endlessMode, boss, __instance.currentStage, AdaptiveDirector.BudgetScalar, __instance);
                if (force == null) return true;                 // credits broken → safe fallback

                __instance.invasionForce = force;               // reinforcement checks use it
                __result = force;
                return false;
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.GenerateInvasionForce", e); return true; }
        }

        // ---- directing: placement --------------------------------------

        [HarmonyPatch(typeof(InvasionManager), "SpawnInvasionWave")]
        [HarmonyPrefix]
        public static bool InvasionManager_SpawnWave(InvasionManager __instance)
        {
            try
            {
                if (!Active || !C.EnablePlacement.Value) return true;
                // WaveEngine.SpawnWave reports whether it placed the wave itself; if it did not,
                // the game's placement runs.
                bool handled = WaveEngine.SpawnWave(__instance);
                return !handled;                                // handled → skip vanilla placement
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.SpawnInvasionWave", e); return true; }
        }

        [HarmonyPatch(typeof(InvasionManager), "StartAttackWave")]
        [HarmonyPostfix]
        public static void InvasionManager_StartAttack()
        {
            // No setting is checked here before the pump is started on each attack start.
            try { WaveEngine.StartReinforcementPump(); }
            catch (Exception e) { Log.Ex("Patch InvasionManager.StartAttackWave", e); }
        }

        [HarmonyPatch(typeof(InvasionManager), "InvasionReinforcementCheck")]
        [HarmonyPrefix]
        public static bool InvasionManager_ReinforcementCheck(InvasionManager __instance)
        {
            try
            {
                if (!Active || !C.EnableReinforcements.Value) return true;
                if (C.MecEnabled.Value) return false;           // MEC owns the cadence entirely
                // Without MEC, each game reinforcement check runs one pump step in place of the
                // game's own logic.
                WaveEngine.PumpOnce(__instance);
                return false;
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.InvasionReinforcementCheck", e); return true; }
        }

        [HarmonyPatch(typeof(InvasionManager), "EndAttack")]
        [HarmonyPostfix]
        public static void InvasionManager_EndAttack(InvasionManager __instance)
        {
            try
            {
                // Director bookkeeping and stopping the wave engine happen before the pacing
                // guard, so they run even when pacing is disabled.
                AdaptiveDirector.NoteWaveEnd();
                WaveEngine.StopAll();
                if (!Active || !C.EnablePacing.Value) return;

                bool boss = Runtime.IsBossWave(__instance);
                // The delay is the base (boss or normal) plus the per-wave increment times (wave −
                // 1), multiplied by the adaptive pacing scalar and, on wave 1 or earlier, by the
                // first-wave multiplier, then raised to a floor. With base 60, increment 2, wave 6
                // and scalar 1, the delay is 60 + 2 × 5 = 70 seconds.
                float firstPart = boss ? C.WaveDelayBoss.Value : C.WaveDelay.Value;
                float scaling   = C.WaveDelayPerWave.Value * Mathf.Max(0, __instance.currentWave - 1);
                float delay     = firstPart + scaling;
                delay *= AdaptiveDirector.PacingScalar;
                if (__instance.currentWave <= 1)
                    delay *= Mathf.Max(0.01f, C.FirstWaveDelayMult.Value);
                // In endless mode the floor is the larger of the normal minimum and the endless
                // floor, so endless waves never come sooner than either.
                float floor = __instance.endlessMode
                    ? Mathf.Max(C.WaveDelayMin.Value, C.EndlessDelayFloor.Value)
                    : C.WaveDelayMin.Value;
                delay = Mathf.Max(floor, delay);
                // As a postfix this write comes after the game's EndAttack and replaces any
                // countdown the game set.
                __instance.waveTimer = delay;
                Log.Info("Wave " + __instance.currentWave + " incoming in " + delay.ToString("0") + "s" + (boss ? " (BOSS)" : "") + ".");
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.EndAttack", e); }
        }

        // ---- directing: final boss/threat roster + repeat policy -------

        /// <summary>
        /// Final boss protection + repeat policy. Outside endless mode, from the
        /// configured wave on, the pick is locked to lastBoss. Otherwise, if repeats
        /// are disallowed, a boss not yet used is preferred.
        /// </summary>
        [HarmonyPatch(typeof(InvasionManager), "PickRandomBoss")]
        [HarmonyPrefix]
        public static bool InvasionManager_PickRandomBoss(InvasionManager __instance)
        {
            try
            {
                if (!Active || !C.EnableBossRules.Value) return true;

                // Clearing currentBoss first means the paths below that return false without a
                // pick leave no boss, for example when the prefab list is empty.
                __instance.currentBoss = null;

                // Final-boss lock — past this wave recycle the finale boss rather than rolling a new one.
                int finalBossFloor = Mathf.Max(1, C.FinalBossFromWave.Value);
                // The lock needs an existing lastBoss; without one, selection falls through to a
                // normal roll. With threshold 10, wave 12 and not endless, lastBoss is reused.
                if (!__instance.endlessMode && __instance.currentWave >= finalBossFloor && __instance.lastBoss != null)
                {
                    __instance.currentBoss = __instance.lastBoss;
                    Log.Verbose("Final boss locked in at wave " + __instance.currentWave + " (threshold " + finalBossFloor + ").");
                    return false;
                }

                // Without the character registry, the game's own picker is used instead.
                if (Global.instance == null || Global.instance.characters == null) return true;

                var bosses = new List<Squad>();
                if (Global.instance.characters.bossSquadPrefabs != null)
                    bosses.AddRange(Global.instance.characters.bossSquadPrefabs);
                // Null prefab entries are dropped so the random index cannot land on one.
                bosses.RemoveAll(s => s == null);
                if (bosses.Count == 0) return false;

                List<Squad> pool = bosses;
                // Filtering a copy keeps the full boss list intact for the fallback.
                if (!C.AllowBossRepeat.Value && __instance.usedBosses != null)
                {
                    var fresh = new List<Squad>(bosses);
                    fresh.RemoveAll(s => __instance.usedBosses.Contains(s));
                    if (fresh.Count > 0) pool = fresh;   // else fall back to any boss.
                }
                // Random.Range with int arguments excludes the upper bound, so the index always
                // falls inside the pool. The pick is then recorded in usedBosses so later calls
                // can exclude it.
                __instance.currentBoss = pool[UnityEngine.Random.Range(0, pool.Count)];
                if (__instance.currentBoss != null && __instance.usedBosses != null)
                    __instance.usedBosses.Add(__instance.currentBoss);
                Log.Verbose("Next boss selected: " + ((__instance.currentBoss != null) ? __instance.currentBoss.squadID : "none"));
                return false;
            }
            catch (Exception e) { Log.Ex("Patch InvasionManager.PickRandomBoss", e); return true; }
        }

        // ---- health ----------------------------------------------------

        /// <summary>
        /// Health multiplier for an invader squad: difficulty, global, per-wave,
        /// per-tier and adaptive components, capped by HealthMultCap.
        /// </summary>
        /// <param name="squad">Invader squad to score.</param>
        /// <param name="rebaseDifficulty">Whether the difficulty component is applied.</param>
        internal static float HealthMultiplier(Squad squad, bool rebaseDifficulty)
        {
            // With no manager or no squad the multiplier is a neutral 1.
            var im = InvasionManager.instance;
            if (im == null || squad == null) return 1f;

            // Components multiply together. For the wave part, HealthPerWave 0.05 at wave 11 gives
            // 1 + 0.05 × 10 = 1.5, and that is exactly 1 at wave 1 or below.
            float mult = 1f;

            // Difficulty component.
            if (rebaseDifficulty)
            {
                // Rebasing divides out a fixed baseline (0.8 for Easy, 1.5 for Brutal) and
                // multiplies in the configured modifier. Brutal with modifier 2.0 gives 2.0 / 1.5
                // ≈ 1.33, and other difficulty levels are left unchanged.
                if (im.difficulty == DifficultyLevel.Easy)
                {
                    float baseline = 0.8f;
                    float leveled = Mathf.Max(0.01f, C.EasyModifier.Value);
                    mult *= leveled / baseline;
                }
                else if (im.difficulty == DifficultyLevel.Brutal)
                {
                    float baseline = 1.5f;
                    float leveled = Mathf.Max(0.01f, C.BrutalModifier.Value);
                    mult *= leveled / baseline;
                }
            }

            // Global component.
            mult *= Mathf.Max(0.01f, C.HealthMultGlobal.Value);

            // Wave component: exactly 1 at wave 1.
            mult *= 1f + Mathf.Max(0f, C.HealthPerWave.Value) * Mathf.Max(0, im.currentWave - 1);

            // Tier factors are used as configured, without clamping, and a tier outside these five
            // leaves mult unchanged.
            switch (squad.tier)
            {
                case SquadTier.Basic: mult *= C.HealthBasic.Value; break;
                case SquadTier.Advanced: mult *= C.HealthAdvanced.Value; break;
                case SquadTier.Elite: mult *= C.HealthElite.Value; break;
                case SquadTier.Siege: mult *= C.HealthSiege.Value; break;
                case SquadTier.Boss: mult *= C.HealthBoss.Value; break;
            }

            mult *= AdaptiveDirector.HealthScalar;   // adaptive durability

            // The cap is raised to at least 1 before use, but there is no lower bound on the
            // result. With a cap of 3, a product of 4.2 returns 3 and a product of 0.7 stays 0.7.
            return Mathf.Min(mult, Mathf.Max(1f, C.HealthMultCap.Value));
        }

        /// <summary>Scales an enemy invader's max health after the game's difficulty setup.</summary>
        /// <param name="__instance">Character receiving the maxHealth adjustment.</param>
        [HarmonyPatch(typeof(Character), "InitDifficultyHealth")]
        [HarmonyPostfix]
        public static void Character_InitDifficultyHealth(Character __instance)
        {
            try
            {
                if (!Active || !C.EnableScaling.Value) return;
                // Only enemy-team characters outside neutral camps, whose squad is an invader, are
                // scaled.
                if (__instance == null || __instance.team != Team.Enemy || __instance.neutralCamp != null) return;
                var sq = __instance.squad;
                if (sq == null || !sq.isInvader) return;

                // Bosses skip the difficulty rebase, while all other invaders get it.
                float mult = HealthMultiplier(sq, !__instance.traits.isBoss);
                // A multiplier of about 1 leaves maxHealth untouched, so no rounding is applied
                // needlessly.
                if (Mathf.Approximately(mult, 1f)) return;
                // The value is rounded up, so 100 × 1.333 becomes 134.
                __instance.stats.maxHealth = Mathf.CeilToInt(__instance.stats.maxHealth * mult);
            }
            catch (Exception e) { Log.Ex("Patch Character.InitDifficultyHealth", e); }
        }

        /// <summary>Scales an enemy squad's GetMaxHealth result by the shared multiplier.</summary>
        /// <param name="__instance">Squad exposing GetMaxHealth.</param>
        /// <param name="__result">Squad.GetMaxHealth result by reference, rewritten to the scaled value.</param>
        [HarmonyPatch(typeof(Squad), "GetMaxHealth")]
        [HarmonyPostfix]
        public static void Squad_GetMaxHealth(Squad __instance, ref float __result)
        {
            try
            {
                if (!Active || !C.EnableScaling.Value) return;
                // Results of zero or less pass through unscaled.
                if (__instance == null || __result <= 0f) return;
                if (__instance.team != Team.Enemy) return;
                // Squads that count only their leader's health are skipped when a leader exists.
                if (__instance.stats.onlyCountLeaderHealth && __instance.leader != null) return;

                // This hook always applies the difficulty rebase and, unlike the character hook,
                // does not check isInvader.
                __result = __result * HealthMultiplier(__instance, rebaseDifficulty: true);
            }
            catch (Exception e) { Log.Ex("Patch Squad.GetMaxHealth", e); }
        }
    }
}
