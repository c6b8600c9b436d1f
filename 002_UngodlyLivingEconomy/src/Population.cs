/*
 * Keeps the population numbers, satisfaction, worker efficiency and housing growth up to date from
 * a building scan and a timed tick. A scan is one BeginScan call, then ScanOne for each building,
 * then EndScan. The scan totals building counts, workers, residents and service coverage in static
 * fields, then copies them to Econ. It also collects the houses that can upgrade. Tick uses the
 * Econ.Population from the last scan to turn per-head demand into stock consumption. It then
 * passes the fill fractions to RecomputeMood, which sets Satisfaction and unrest and then calls
 * RecomputeEfficiency. TryGrowHousing reads the house list from the last scan and the mood state
 * left by Tick.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    // Population, wage costs, basket satisfaction, unrest and the housing
    // growth heartbeat combined with the wages switch.
    public static class Population
    {
        // Scan pass accumulators, reset by BeginScan.
        private static int _sPop;
        private static int _sHousing;
        private static int _sWorkers;
        private static int _sResidents;
        private static int _sStore;
        private static int _sKeep;
        private static int _sProd;
        private static int _sServiceSlots;
        private static int _sServiceHits;

        /// <summary>
        /// Houses whose current level reported canUpgrade at scan time. BeginScan clears the list,
        /// so TryGrowHousing only sees houses from the last scan.
        /// </summary>
        private static readonly List<BuildingHousing> _housingForGrowth = new List<BuildingHousing>(64);
        /// <summary>
        /// The start value sits far in the past, so with the clock at zero or later the interval
        /// check passes on the first attempt for any interval under 99999 seconds.
        /// </summary>
        private static float _lastGrowthAt = -99999f;

        public static void BeginScan()
        {
            _sPop = _sHousing = _sWorkers = _sResidents = 0;
            _sStore = _sKeep = _sProd = 0;
            _sServiceSlots = _sServiceHits = 0;
            _housingForGrowth.Clear();
        }

        /// <summary>
        /// Count one world building. Works only from live manager fields,
        /// never the deactivated prefab templates.
        /// </summary>
        public static void ScanOne(Building b)
        {
            // An unplaced building is skipped before any counter changes, so it adds to no total.
            if (b == null || !b.status.placed) return;

            if (b.typeReference == BuildingType.STORE) _sStore++;
            else if (b.typeReference == BuildingType.KEEP) _sKeep++;

            var wd = b.workerData;
            if (wd != null && wd.workerLogic && wd.workerPrefab != null)
            {
                // The prefab's isResident trait decides how a worker building counts. A resident
                // building counts only while it has a worker. Any other worker building counts as
                // production while not disabled, and adds a worker only while that worker is
                // alive.
                bool isResident = wd.workerPrefab.traits != null && wd.workerPrefab.traits.isResident;
                if (isResident)
                {
                    if (wd.worker != null) _sResidents++;
                }
                else
                {
                    if (!b.status.isDisabled) _sProd++;
                    if (wd.worker != null && wd.worker.status.isAlive) _sWorkers++;
                }
            }

            BuildingHousing hs = b.housingScript;
            if (hs != null)
            {
                _sHousing++;
                _sPop += hs.population;
                // Each house adds four slots and at most four hits, so coverage stays within 0..1.
                // For example, houses with 3 and 6 services give (3+4)/8 = 0.875.
                _sServiceSlots += 4;
                if (hs.accessedServices != null)
                    _sServiceHits += Mathf.Min(4, hs.accessedServices.Count);

                var hl = hs.currentHousingLevelData;
                if (hl != null && hl.canUpgrade) _housingForGrowth.Add(hs);
            }
        }

        public static void EndScan()
        {
            Econ.Population = _sPop;
            Econ.HousingCount = _sHousing;
            Econ.WorkerCount = _sWorkers;
            Econ.ResidentCount = _sResidents;
            Econ.StorehouseCount = _sStore;
            Econ.KeepCount = _sKeep;
            Econ.ProductionBuildingCount = _sProd;
            // A scan that finds no housing gives coverage 0 rather than dividing by zero.
            Econ.ServiceCoverage = _sServiceSlots > 0 ? (float)_sServiceHits / _sServiceSlots : 0f;
            Econ.TicksPopulation++;
        }

        /// <summary>Daily per-capita demand scaled to the elapsed window.</summary>
        private static float Demand(float perPopPerDay, float seconds)
        {
            // Example: 0.5 per head per day, 20 people, a wave multiplier of 1, and a 30 s window
            // of a 300 s day give 10 × 0.1 = 1 unit.
            if (perPopPerDay <= 0f || Econ.Population <= 0) return 0f;
            float perDay = perPopPerDay * Econ.Population * Econ.WaveDemandMultiplier;
            return perDay * (seconds / Econ.DaySeconds);
        }

        /// <summary>
        /// Consume a basket need against stock with a carry accumulator.
        /// Returns the filled fraction (1 = fully supplied, 0 = nothing).
        /// </summary>
        private static float ConsumeNeed(ResourceType t, float wanted)
        {
            if (wanted <= 0f) return 1f;
            Commodity c = Econ.Get(t);
            if (c == null) return 1f;

            // Fractional demand builds up across calls and only whole units leave the stock. With
            // 0.4 wanted per tick, the carry reaches 0.4 and then 0.8 with nothing taken. On the
            // third tick it reaches 1.2, one unit is taken and 0.2 remains.
            c.ConsumeCarry += wanted;
            int take = Mathf.FloorToInt(c.ConsumeCarry);
            // While the carry is under one unit, the fill depends only on whether any stock
            // exists, so an empty store reads as a full shortfall.
            if (take <= 0) return c.Stock > 0 ? 1f : 0f;

            int have = c.Stock;
            int used = Mathf.Min(take, have);
            if (used > 0)
            {
                Rt.AddStock(t, -used);
                c.ConsumeCarry -= used;
                Econ.NoteLoss(t, used);
            }
            // Example: a carry of 3.5 against a stock of 1 takes 3 and uses 1, leaving a carry of
            // 2.5. Dropping the 2 missed units leaves 0.5 and a fill of 1/3, so a shortage never
            // comes back later as a burst.
            var missed = take - used;
            if (missed > 0)
            {
                // Unmet demand is dropped, not carried forward.
                c.ConsumeCarry -= missed;
                if (c.ConsumeCarry < 0f) c.ConsumeCarry = 0f;
            }
            return (float)used / take;
        }

        /// <summary>
        /// The heartbeat call. Consume the daily basket, refresh satisfaction
        /// and efficiency.
        /// </summary>
        public static void Tick(float seconds)
        {
            if (seconds <= 0f) return;

            // When population is off, the fills are set to full but mood is still recomputed.
            // Satisfaction then keeps easing toward its target instead of freezing.
            bool popOn = C.MasterEnable.Value && C.EnablePopulation.Value;
            if (!popOn)
            {
                Econ.SatFood = Econ.SatAle = 1f;
                Econ.Starving = false;
                RecomputeMood(seconds, 1f, 1f);
                return;
            }

            // During an attack population is frozen so a siege cannot drain
            // food, sour moods or trigger unrest swings. Hold all state.
            if (Rt.AttackInProgress)
            {
                // Passing the stored fills keeps the target where it was, and Starving is left
                // unchanged.
                RecomputeMood(seconds, Econ.SatFood, Econ.SatAle);
                return;
            }

            float foodWant = Demand(C.FoodPerPopPerDay.Value, seconds);
            float aleWant = Demand(C.AlePerPopPerDay.Value, seconds);
            float woodWant = Demand(C.WoodPerPopPerDay.Value, seconds);

            float foodFill = ConsumeNeed(ResourceType.food, foodWant);
            float aleFill = ConsumeNeed(ResourceType.ale, aleWant);
            // Wood is drawn from stock, but its fill does not affect mood.
            ConsumeNeed(ResourceType.wood, woodWant);

            // The 0.999 tolerance makes any food shortfall count as starving. The foodWant check
            // rules out ticks with no population or no food demand.
            Econ.Starving = C.StarvationEnabled.Value && foodFill < 0.999f && foodWant > 0f;

            RecomputeMood(seconds, foodFill, aleFill);
        }

        private static void RecomputeMood(float seconds, float foodFill, float aleFill)
        {
            Econ.SatFood = Mathf.Clamp01(foodFill);
            Econ.SatAle = Mathf.Clamp01(aleFill);
            Econ.SatService = Mathf.Clamp01(Econ.ServiceCoverage);
            // Example: 0.6 paid against a fair level of 0.8 gives 0.75. The 0.01 floor prevents
            // division by zero.
            Econ.SatWage = Mathf.Clamp01(Econ.WagesPaidFraction / Mathf.Max(0.01f, C.WageFairLevel.Value));

            // Tax pain starts once the rate goes above normal.
            float rate = C.EnableTaxation.Value ? C.TaxRate.Value : 1f;
            // A rate of 1.5 gives 1 − 0.5 × 0.6 = 0.7, and any rate of 1 or less gives 1. With
            // taxation off, the rate counts as 1.
            Econ.SatTax = Mathf.Clamp01(1f - Mathf.Max(0f, rate - 1f) * 0.6f);

            float wFood = C.SatisfactionFoodWeight.Value;
            float wAle = C.SatisfactionAleWeight.Value;
            float wSvc = C.SatisfactionServiceWeight.Value;
            // Zeroing the wage weight removes wages from both the weighted sum and the total.
            float wWage = C.EnableWages.Value ? C.SatisfactionWageWeight.Value : 0f;
            float wTax = C.SatisfactionTaxWeight.Value;

            float total = wFood + wAle + wSvc + wWage + wTax;
            float target;
            if (total <= 0f)
            {
                // If the weights sum to zero or less, a fixed target of 0.7 is used instead of
                // dividing by the total.
                target = 0.7f;
            }
            else
            {
                target = (Econ.SatFood * wFood + Econ.SatAle * wAle + Econ.SatService * wSvc
                          + Econ.SatWage * wWage + Econ.SatTax * wTax) / total;
            }

            // Starving pulls the whole mood down hard on top of food satisfaction.
            if (Econ.Starving) target *= 0.5f;

            // Combined-mode bridge offset.
            target = Mathf.Clamp01(target + LinkBridge.SatisfactionOffset);

            // Satisfaction moves toward the target through Rt.Ema over the elapsed seconds. Unrest
            // is judged on this smoothed value, not on the raw target.
            Econ.Satisfaction = Mathf.Clamp01(
                Rt.Ema(Econ.Satisfaction, target, C.SatisfactionHalfLife.Value, seconds));
            Econ.InUnrest = Econ.Satisfaction < C.UnrestThreshold.Value;
            RecomputeEfficiency();
        }

        /// <summary>Derive the combined worker efficiency.</summary>
        public static void RecomputeEfficiency()
        {
            float floorEff = C.MinEfficiency.Value;
            float capEff = C.MaxEfficiency.Value;
            // Raising the cap to the floor keeps the Lerp range ordered even when the settings are
            // reversed.
            if (capEff < floorEff) capEff = floorEff;

            if (!C.MasterEnable.Value || !C.EnablePopulation.Value)
            {
                Econ.Efficiency = 1f;
                return;
            }

            // Unpaid wages that stop work pin everything to the floor.
            if (C.EnableWages.Value && C.UnpaidWagesStopWork.Value && Econ.WagesPaidFraction < 0.999f)
            {
                Econ.Efficiency = floorEff;
                return;
            }

            // Example: a floor of 0.5, a cap of 1.5 and satisfaction of 0.6 give 1.1.
            float eff = Mathf.Lerp(floorEff, capEff, Econ.Satisfaction);

            if (C.EnableWages.Value && !C.UnpaidWagesStopWork.Value && Econ.WagesPaidFraction < 1f)
            {
                float short01 = 1f - Econ.WagesPaidFraction;
                // Example: 0.8 paid with a penalty of 0.5 multiplies efficiency by 0.9.
                eff *= 1f - short01 * C.UnpaidEfficiencyPenalty.Value;
            }

            if (Econ.InUnrest)
            {
                switch (C.Unrest.Value)
                {
                    case UnrestSeverity.Cosmetic: break;
                    case UnrestSeverity.Mild: eff *= 0.9f; break;
                    case UnrestSeverity.Standard: eff *= 0.75f; break;
                    case UnrestSeverity.Harsh: eff *= 0.5f; break;
                }
            }
            // Wage and unrest penalties can take efficiency as low as half the floor, but never
            // above the cap.
            Econ.Efficiency = Mathf.Clamp(eff, floorEff * 0.5f, capEff);
        }

        /// <summary>
        /// Upgrade one housing level when the settlement is fed, content and
        /// the interval has elapsed. Respects every native upgrade condition.
        /// </summary>
        public static void TryGrowHousing()
        {
            if (!C.MasterEnable.Value || !C.EnablePopulation.Value || !C.AutoUpgradeHousing.Value) return;
            if (Rt.AttackInProgress) return;
            if (Econ.Satisfaction < C.AutoUpgradeSatisfaction.Value) return;
            if (Econ.InUnrest) return;

            float now = GameClock.SegmentNow;
            // The interval counts from the last upgrade that actually raised a level.
            if (now - _lastGrowthAt < C.AutoUpgradeIntervalSeconds.Value) return;
            if (Econ.Starving) return;

            // The first house in scan order that still passes the checks is tried. canUpgrade and
            // the cost are checked again because they may have changed since the scan.
            for (int i = 0; i < _housingForGrowth.Count; i++)
            {
                BuildingHousing hs = _housingForGrowth[i];
                if (hs == null || hs.currentHousingLevelData == null) continue;
                if (!hs.currentHousingLevelData.canUpgrade) continue;
                if (hs.currentHousingLevelData.upgradeCost == null) continue;
                if (!TownManager.instance.resources.HasResourceData(hs.currentHousingLevelData.upgradeCost, false)) continue;

                int before = hs.currentHousingLevel;
                hs.DoUpgrade(false);
                if (hs.currentHousingLevel != before)
                {
                    _lastGrowthAt = now;
                    Econ.Say("A household prospered and expanded its home.", 1);
                }
                // Returns after one attempt whether or not the level rose, so at most one upgrade
                // happens per call. A failed attempt leaves the timer alone, so the next call can
                // try again.
                return;
            }
        }
    }
}
