/*
 * Turns each commodity's stock and recent flow into a target price, then eases the shown price
 * toward it. Each Tick takes the gain and loss counters gathered since the previous call and
 * converts them to per-day rates. It resets those counters, so no other code should read them as
 * sample windows. Tick also ends expired shocks and builds the target from the stock ratio and,
 * under StockAndFlow, from net flow. The target is clamped between floor and ceiling multiples of
 * the base price. ApplyShock sets the multiplier that Tick folds in. StockpileValue and
 * ProsperityIndex only read the resulting prices and stock.
 */
using System;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    // The heartbeat of the economy.
    public static class Pricing
    {
        /// <summary>Refresh price targets and smoothed prices for every commodity.</summary>
        public static void Tick(float dt)
        {
            if (dt <= 0f) return;

            bool live = C.MasterEnable.Value && C.EnablePricing.Value;
            float now = GameClock.SegmentNow;
            float daySeconds = Econ.DaySeconds;
            float elasticity = C.GlobalElasticity.Value;
            float scarStrength = C.ScarcityStrength.Value;
            float absStrength = C.AbundanceStrength.Value;
            float flowInfluence = C.FlowInfluence.Value;
            float flowHalf = C.FlowHalfLife.Value;
            float floorMul = C.PriceFloorMultiplier.Value;
            float ceilMul = C.PriceCeilingMultiplier.Value;
            float smooth = C.PriceSmoothingHalfLife.Value;
            PriceModel model = C.Model.Value;

            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                Commodity c = Econ.Get(t);
                if (c == null) continue;

                // Convert the window inflow/outflow to per-day long-run rates.
                float inDay = c.GainedSinceSample / dt * daySeconds;
                float outDay = c.LostSinceSample / dt * daySeconds;
                c.GainedSinceSample = 0f;
                c.LostSinceSample = 0f;
                c.ProducedPerDay = Rt.Ema(c.ProducedPerDay, inDay, flowHalf, dt);
                c.ConsumedPerDay = Rt.Ema(c.ConsumedPerDay, outDay, flowHalf, dt);

                // Decay a fading named shock.
                if (c.ShockMultiplier != 1f && now >= c.ShockExpiry)
                {
                    c.ShockMultiplier = 1f;
                    c.ShockExpiry = 0f;
                }

                float basePrice = c.BasePrice;

                // A Fixed model or disabled pricing sets the price straight to base times shock,
                // with no clamp or smoothing.
                if (!live || model == PriceModel.Fixed)
                {
                    c.TargetPrice = basePrice * c.ShockMultiplier;
                    c.Price = Mathf.Max(0.01f, c.TargetPrice);
                    continue;
                }

                // The ratio is clamped to 0.05..20 so the power term stays bounded in both
                // directions.
                float ratio = Mathf.Clamp(c.StockRatio, 0.05f, 20f);
                float inv;
                if (ratio < 1f)
                {
                    // Scarcity: low stock means a high price.
                    inv = Mathf.Pow(1f / ratio, scarStrength * elasticity);
                }
                else
                {
                    // Abundance: high stock means a discounted price.
                    inv = Mathf.Pow(1f / ratio, absStrength * elasticity);
                }

                // Flow influence nudges the price by net daily surplus or deficit.
                float flowAdj = 1f;
                if (model == PriceModel.StockAndFlow && flowInfluence > 0f)
                {
                    float net = c.NetFlowPerDay;
                    int target = c.Target;
                    // Net flow is measured against the target stock and clamped to ±2. A surplus
                    // lowers the price and a deficit raises it: rel 0.5 with influence 1 gives
                    // e^−0.5 ≈ 0.61. A zero target means no adjustment.
                    float rel = target > 0 ? net / target : 0f;
                    rel = Mathf.Clamp(rel, -2f, 2f);
                    flowAdj = Mathf.Exp(-rel * flowInfluence);
                }

                float raw = basePrice * inv * flowAdj * c.ShockMultiplier;
                float floor = basePrice * floorMul;
                float ceil = basePrice * ceilMul;
                // Reversed floor and ceiling settings are swapped so the clamp stays valid.
                if (floor > ceil) { var swap = floor; floor = ceil; ceil = swap; }
                c.TargetPrice = Mathf.Clamp(raw, floor, ceil);

                // A half-life of zero or less snaps the price straight to the target.
                if (smooth <= 0f) c.Price = c.TargetPrice;
                else c.Price = Rt.Ema(c.Price, c.TargetPrice, smooth, dt);

                if (c.Price < 0.01f) c.Price = 0.01f;
            }
            Econ.TicksPrice++;
        }

        /// <summary>
        /// Apply or extend a named demand or supply shock on top of the price
        /// model. multiplier greater than 1 raises price, less than 1 lowers it.
        /// </summary>
        public static void ApplyShock(ResourceType t, float multiplier, float durationSeconds)
        {
            Commodity c = Econ.Get(t);
            if (c == null) return;
            // A non-positive multiplier counts as 1, so the call only extends the duration. Shocks
            // stack by multiplication within 0.1..10. Expiry is only ever moved later, by at least
            // one second from now.
            if (multiplier <= 0f) multiplier = 1f;
            c.ShockMultiplier *= multiplier;
            c.ShockMultiplier = Mathf.Clamp(c.ShockMultiplier, 0.1f, 10f);
            float now = GameClock.SegmentNow;
            float until = now + Mathf.Max(1f, durationSeconds);
            if (until > c.ShockExpiry) c.ShockExpiry = until;
        }

        /// <summary>Sum of all smoothed prices times stock, a wealth signal.</summary>
        public static double StockpileValue()
        {
            double sum = 0;
            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                if (c == null) continue;
                sum += (double)c.Stock * c.Price;
            }
            return sum;
        }

        /// <summary>Weighted stock ratio across tradable goods, the prosperity read.</summary>
        public static float ProsperityIndex()
        {
            // Each good is weighted by base price times target, and its ratio is capped at 1, so
            // surplus never raises the index. Goods with no weight are skipped, and if none have
            // weight the result is 0.
            double num = 0, den = 0;
            for (var i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Econ.Get(Rt.Commodities[i]);
                if (c == null) continue;
                float w = c.BasePrice * c.Target;
                if (w <= 0f) continue;
                num += Mathf.Clamp01(c.StockRatio) * w;
                den += w;
            }
            if (den <= 0) return 0f;
            return (float)(num / den);
        }
    }
}
