using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    // Output modifiers. Yield applies where deliveries are finalised.
    // Speed is applied by transpiling the production methods to scale the
    // deltaTime they read, which changes the simulated rate inside the
    // original methods without replacing their internals.
    public static class Production
    {
        // Known production methods whose deltaTime reads are scaled.
        // Missing methods are skipped with a note.
        public static readonly string[,] SpeedTargets = new string[,]
        {
            { "BuildingAppleOrchard", "GrowthLogic" },
            { "BuildingBakery", "BakeBreadLogic" },
            { "BuildingFlourMill", "MillingLogic" },
            { "BuildingGrainField", "GrowthLogic" },
            { "BuildingIronMine", "SmeltingLogic" },
            { "VillagerJobAppleFarmer", "HarvestLogic" },
            { "VillagerJobBaker", "PrepareBreadLogic" },
            { "VillagerJobBlacksmith", "CraftLogic" },
            { "VillagerJobBrewer", "BrewLogic" },
            { "VillagerJobFisherman", "HarvestLogic" },
            { "VillagerJobGrainFarmer", "HarvestLogic" },
            { "VillagerJobGrainFarmer", "SeedLogic" },
            { "VillagerJobHopsFarmer", "HarvestLogic" },
            { "VillagerJobHopsFarmer", "PlantLogic" },
            { "VillagerJobIronMiner", "HarvestLogic" },
            { "VillagerJobPigFarmer", "ProcessLogic" },
            { "VillagerJobStoneMiner", "HarvestLogic" },
            { "VillagerJobStoneMiner", "ChiselLogic" },
            { "VillagerJobTanner", "ProcessSkinLogic" },
            { "VillagerJobTanner", "CraftLogic" },
            { "VillagerJobWoodcutter", "HarvestLogic" },
            { "VillagerJobWoodcutter", "SawLogic" },
            { "VillagerJobWoodcutter", "PlantTreeLogic" },
        };

        /// <summary>
        /// Resolved once. If either lookup fails, the transpiler passes the IL through unchanged.
        /// </summary>
        private static readonly FieldInfo DeltaTimeField = AccessTools.Field(typeof(TimeManager), "deltaTime");
        private static readonly MethodInfo SpeedFactorMethod =
            AccessTools.Method(typeof(Production), nameof(SpeedFactor));

        public static int RewrittenSites;
        public static int PatchedMethods;

        /// <summary>World time factor for production, 0..big. Always falls back to 1.</summary>
        public static float SpeedFactor()
        {
            // Runs inside patched game methods on every deltaTime read, so any exception yields 1
            // and game logic continues. A null MasterEnable means config is not bound yet.
            try
            {
                if (C.MasterEnable == null || !C.MasterEnable.Value) return 1f;
                if (!C.EnableProduction.Value) return 1f;

                float f = C.GlobalSpeedMultiplier.Value;
                if (C.EfficiencyAffectsSpeed.Value) f *= Econ.Efficiency;

                // The siege multiplier applies only when the siege economy is on, an attack is
                // under way, and ProductionPausedDuringSiege is false.
                if (C.EnableSiegeEconomy.Value && Rt.AttackInProgress && !C.ProductionPausedDuringSiege.Value)
                    f *= C.SiegeProductionMultiplier.Value;

                // Negative factors become 0, which stalls the scaled work instead of running it
                // backwards.
                return f > 0f ? f : 0f;
            }
            catch { return 1f; }
        }

        /// <summary>Yield factor for one resource. Never negative, never broken.</summary>
        public static float YieldFactor(ResourceType t, bool upgraded)
        {
            float f = C.GlobalYieldMultiplier.Value;
            // Indexed by the enum's integer value. A null entry leaves the factor as is.
            var entry = C.YieldMultiplier[(int)t];
            if (entry != null) f *= entry.Value;
            f *= Econ.DifficultyMultiplier;

            if (C.EfficiencyAffectsYield.Value) f *= Econ.Efficiency;

            if (upgraded && C.UpgradedBuildingBonusEnabled.Value)
                f *= 1f + C.UpgradedBuildingBonus.Value;

            if (C.DiminishingReturns.Value) f *= DiminishingFactor(t);

            return f < 0f ? 0f : f;
        }

        /// <summary>
        /// Smooth diminishing curve on a goods stock ratio. Below the start
        /// ratio yield is full; above it, it tapers toward the configured floor
        /// as the stock ratio grows.
        /// </summary>
        public static float DiminishingFactor(ResourceType t)
        {
            Commodity c = Econ.Get(t);
            if (c == null) return 1f;
            float start = C.DiminishingStart.Value;
            float ratio = c.StockRatio;
            if (ratio <= start) return 1f;

            float floor = C.DiminishingFloor.Value;
            // The span floor avoids division by zero when start is 0. With start 1 and floor 0.5,
            // ratio 2 gives 0.75 and ratio 4 gives 0.625, approaching the floor.
            float span = Mathf.Max(0.0001f, start);
            float x = (ratio / span);
            float curve = 1f / x;
            return Mathf.Clamp(Mathf.Lerp(floor, 1f, curve), floor, 1f);
        }

        /// <summary>
        /// Called when a worker finishes a delivery. Scales what the worker
        /// just delivered, books the stock, shows an indicator, and counts the
        /// work for price windows. If Production is off this still records
        /// production so pricing has data, then returns untouched.
        /// </summary>
        public static void OnDelivered(VillagerJob job, Building deliveredTo)
        {
            if (job == null) return;
            // With the master switch off, nothing is recorded, not even the price signal.
            if (C.MasterEnable == null || !C.MasterEnable.Value) return;

            if (!C.EnableProduction.Value)
            {
                RecordOnly(job);
                return;
            }

            // Upgraded status comes from the worker's home, and it also selects the upgraded
            // delivery set.
            bool upgraded = job.character != null && job.character.home != null
                && job.character.home.upgradeData != null && job.character.home.upgradeData.isUpgraded;

            ResourceData res = job.deliveryResources;
            if (upgraded) res = job.deliveryResourcesUpgraded;
            if (res == null) return;

            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                int n = res.GetResourceAmount(t);
                if (n <= 0) continue;
                Commodity c = Econ.Get(t);
                if (c == null) continue;

                float f = YieldFactor(t, upgraded);
                // Deliveries are already in the store; apply the adjustment as
                // a delta so 1.0 changes nothing and the base logic is untouched.
                float delta = n * (f - 1f);
                c.YieldCarry += delta;
                // The cast truncates toward zero, so a carry of -1.7 books -1 and keeps -0.7 for
                // later.
                int whole = (int)c.YieldCarry;
                if (whole != 0)
                {
                    c.YieldCarry -= whole;
                    // Never push stock past capacity in one step.
                    if (whole > 0)
                    {
                        int headroom = Storage.HeadroomFor(t);
                        // Any amount trimmed to fit headroom has already left the carry, so it is
                        // discarded rather than deferred.
                        if (headroom < whole) whole = headroom;
                    }
                    else
                    {
                        // Cushion loss, but never drop below what was delivered.
                        if (-whole > n) whole = -n;
                    }
                    if (whole != 0)
                    {
                        Rt.AddStock(t, whole);
                        ShowIndicator(t, whole, deliveredTo);
                    }
                }

                // Feed the plausible gross onto the price inflow window.
                int gross = n + (whole > 0 ? whole : 0);
                if (whole < 0) gross = n + whole;
                if (gross > 0) Econ.NoteGain(t, gross);

                // One clamp here keeps the store sane between minute ticks.
                Storage.ClampNow(t);
            }

            // Gold in the delivery is scaled by the same yield factors.
            int goldAmount = res.GetResourceAmount(ResourceType.gold);
            if (goldAmount > 0)
            {
                // Gold uses only the global multiplier, difficulty and efficiency. Per-resource
                // multipliers, the upgrade bonus and diminishing returns do not apply. 10 gold at
                // factor 1.2 adds 2.
                float gf = C.GlobalYieldMultiplier.Value * Econ.DifficultyMultiplier;
                if (C.EfficiencyAffectsYield.Value) gf *= Econ.Efficiency;
                float gd = goldAmount * (gf - 1f);
                // Gold has no carry, so adjustments under 0.01 are dropped.
                if (Mathf.Abs(gd) >= 0.01f) Rt.AddGold(gd);
            }
        }

        /// <summary>Production off: keep the market signal without touching the store.</summary>
        private static void RecordOnly(VillagerJob job)
        {
            ResourceData r = job.deliveryResources;
            Character c = job.character;
            if (c != null && c.home != null && c.home.upgradeData != null && c.home.upgradeData.isUpgraded)
                r = job.deliveryResourcesUpgraded;
            if (r == null) return;
            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                int n = r.GetResourceAmount(t);
                if (n > 0) Econ.NoteGain(t, n);
            }
        }

        private static void ShowIndicator(ResourceType t, int amount, Building deliveredTo)
        {
            if (amount == 0) return;
            try
            {
                // The first indicator has no building, and a second follows for non-keep
                // recipients.
                GUIResourceDepositIndicator.SpawnIndicator(t, amount, null, default(Vector3));

                // A delivery to any building other than the keep gets a second
                // indicator at the recipient's site.
                if (deliveredTo != null && TownManager.instance != null
                    && deliveredTo != TownManager.instance.keep)
                {
                    GUIResourceDepositIndicator.SpawnIndicator(t, amount, deliveredTo, default(Vector3));
                }
            }
            catch (Exception e)
            {
                Log.Ex("Production.ShowIndicator", e);
            }
        }

        /// <summary>
        /// IL transpiler that scales every deltaTime read in the patched
        /// method. Multiplying the loaded deltaTime by the speed factor scales
        /// the perceived work speed while leaving the method logic untouched.
        /// </summary>
        public static IEnumerable<CodeInstruction> SpeedTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            var rewritten = 0;
            foreach (CodeInstruction ins in instructions)
            {
                // The original load is emitted first, leaving deltaTime on the stack to be
                // multiplied by SpeedFactor. Only static field loads match.
                yield return ins;
                if (DeltaTimeField == null || SpeedFactorMethod == null) continue;
                if (ins.opcode == OpCodes.Ldsfld && ins.operand as FieldInfo == DeltaTimeField)
                {
                    yield return new CodeInstruction(OpCodes.Call, SpeedFactorMethod);
                    yield return new CodeInstruction(OpCodes.Mul);
                    rewritten++;
                }
            }
            // This runs only once Harmony has enumerated all the instructions. The count
            // accumulates across every patched method.
            RewrittenSites += rewritten;
        }

        /// <summary>Apply the transpiler to every known production method.</summary>
        public static void ApplySpeedPatches(Harmony harmony)
        {
            RewrittenSites = 0;
            PatchedMethods = 0;
            var transpiler = new HarmonyMethod(
                AccessTools.Method(typeof(Production), nameof(SpeedTranspiler)));

            var count = SpeedTargets.GetLength(0);
            for (var i = 0; i < count; i++)
            {
                string typeName = SpeedTargets[i, 0];
                string methodName = SpeedTargets[i, 1];
                try
                {
                    Type type = AccessTools.TypeByName(typeName);
                    if (type == null)
                    {
                        Log.Warn("Speed patch: type not found - " + typeName);
                        continue;
                    }
                    // Only parameterless overloads are matched.
                    MethodInfo m = AccessTools.Method(type, methodName, Type.EmptyTypes);
                    if (m == null)
                    {
                        Log.Warn("Speed patch: method not found - " + typeName + "." + methodName);
                        continue;
                    }
                    // Each target has its own try, so one failed patch does not stop the rest.
                    harmony.Patch(m, transpiler: transpiler);
                    PatchedMethods++;
                }
                catch (Exception e)
                {
                    Log.Ex("Speed patch " + typeName + "." + methodName, e);
                }
            }
            Log.Info("Production speed transpiler attached to " + PatchedMethods + "/" + count
                     + " methods, rewriting " + RewrittenSites + " deltaTime site(s).");
        }
    }
}
