/*
 * Enforces stock limits and decays goods over time. RecomputeCapacity sets one shared capacity for
 * every commodity from the storehouse and keep counts left by the last population scan. Tick first
 * recomputes capacity, then trims a percentage of any overflow, then applies spoilage to what
 * remains. ClampNow and HeadroomFor let delivery code cap stock straight away between ticks. A
 * capacity of 0 counts as unlimited in every method.
 */
using UnityEngine;

namespace UngodlyLivingEconomy
{
    // Capacity from storehouses and the keep, spoilage, and the overflow clamp.
    public static class Storage
    {
        /// <summary>Recompute every commodity capacity from live building counts.</summary>
        public static void RecomputeCapacity()
        {
            bool on = C.MasterEnable.Value && C.EnableStorage.Value && C.CapacityEnabled.Value;
            int cap = 0;
            if (on)
            {
                // Example: a base of 100 plus 50 for each of 2 storehouses plus 200 for one keep
                // gives 400. When capacity is off, it stays at 0, which means unlimited.
                cap = C.BaseCapacity.Value
                    + C.CapacityPerStorehouse.Value * Econ.StorehouseCount
                    + C.CapacityPerKeep.Value * Econ.KeepCount;
                if (cap < 1) cap = 1;
            }
            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                if (c != null) c.Capacity = cap;
            }
        }

        /// <summary>
        /// Storage tick: overflow clamp plus spoilage, given the elapsed seconds.
        /// </summary>
        public static void Tick(float seconds)
        {
            if (seconds <= 0f) return;
            if (!C.MasterEnable.Value || !C.EnableStorage.Value) return;

            RecomputeCapacity();

            float portion = seconds / Econ.DaySeconds;
            bool spoilOn = C.SpoilageEnabled.Value;
            float spoilGlobal = C.GlobalSpoilageMultiplier.Value;
            float overflowFrac = C.OverflowLossPercent.Value * 0.01f;
            int cutBack = 0, claims = 0;

            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                Commodity c = Econ.Get(t);
                if (c == null) continue;

                int before = c.Stock;

                // Overflow clamp: trim anything over capacity.
                if (c.Capacity > 0 && before > c.Capacity)
                {
                    int excess = before - c.Capacity;
                    // Example: an excess of 7 at 30% cuts ceil(2.1) = 3 units. At 100% or more the
                    // whole excess goes, and at 0% nothing does.
                    int cut = overflowFrac >= 1f ? excess : Mathf.CeilToInt(excess * overflowFrac);
                    if (cut > 0)
                    {
                        Rt.AddStock(t, -cut);
                        c.TotalOverflowed += cut;
                        Econ.NoteLoss(t, cut);
                        // The stock count is refreshed so spoilage applies to the trimmed stock.
                        before = c.Stock;
                        cutBack++;
                    }
                }

                if (!spoilOn || spoilGlobal <= 0f || before <= 0) continue;

                float pct = C.SpoilPercentPerDay[(int)t] == null ? 0f : C.SpoilPercentPerDay[(int)t].Value * 0.01f * spoilGlobal;
                if (pct <= 0f) continue;

                // Compound decay over the elapsed portion of a day.
                float chance = 1f - Mathf.Pow(Mathf.Max(0f, 1f - pct), portion);
                float lost = before * chance;
                // Fractional losses carry over between ticks, and a single claim never takes more
                // than the current stock.
                c.SpoilCarry += lost;
                int claim = Mathf.FloorToInt(c.SpoilCarry);
                if (claim > 0)
                {
                    if (claim > before) claim = before;
                    Rt.AddStock(t, -claim);
                    c.SpoilCarry -= claim;
                    c.TotalSpoiled += claim;
                    Econ.NoteLoss(t, claim);
                    claims++;
                }
            }

            if (cutBack > 0) Log.Verbose("Storage overflow discarded goods in " + cutBack + " categor(y/ies).");
            if (claims > 0) Log.Verbose("Spoilage claimed goods in " + claims + " categor(y/ies).");
            Econ.TicksStorage++;
        }

        /// <summary>Clamp one resource right now (used after production deposits).</summary>
        public static int ClampNow(ResourceType t)
        {
            // Unlike Tick, this trims the whole excess at once and does not note the cut as a
            // price-window loss. It returns the units removed.
            if (!C.MasterEnable.Value || !C.EnableStorage.Value || !C.CapacityEnabled.Value) return 0;
            Commodity c = Econ.Get(t);
            if (c == null || c.Capacity <= 0) return 0;
            int before = c.Stock;
            if (before <= c.Capacity) return 0;
            int cut = before - c.Capacity;
            Rt.AddStock(t, -cut);
            c.TotalOverflowed += cut;
            return cut;
        }

        /// <summary>Headroom left under the commodity capacity right now.</summary>
        public static int HeadroomFor(ResourceType t)
        {
            // Capacity being off, or a capacity of 0, returns int.MaxValue. An unknown commodity
            // returns 0.
            if (!C.MasterEnable.Value || !C.EnableStorage.Value || !C.CapacityEnabled.Value)
                return int.MaxValue;
            Commodity c = Econ.Get(t);
            if (c == null) return 0;
            if (c.Capacity <= 0) return int.MaxValue;
            int room = c.Capacity - c.Stock;
            return room > 0 ? room : 0;
        }
    }
}
