/*
 * Defines five effects, each making one change when Apply is called: moving gold by a fixed amount
 * or by a percentage, shifting satisfaction, running an extra caravan, or announcing a message.
 * Fixed gold, percentage gold and satisfaction changes are multiplied by EventMagnitude; the fixed
 * gold change is scaled only when ScaleWithMagnitude is set. The effects share no state with each
 * other and act directly on the shared economy, trade and population statics.
 */
using System;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public sealed class AdjustGoldEffect : Effect
    {
        public float Amount;
        public bool ScaleWithMagnitude = true;

        public AdjustGoldEffect() { }

        public override void Apply()
        {
            float raw = Amount;
            if (ScaleWithMagnitude)
                raw *= C.EventMagnitude.Value;

            // Never let an event push the treasury below the floor.
            if (raw < 0f)
            {
                // Losses are clipped so gold ends no lower than GoldFloor: with Gold 300, floor
                // 100 and raw -250, spendable is 200 and raw becomes -200. At or below the floor
                // the loss is skipped, and gains are never clipped.
                float spendable = Rt.Gold - C.GoldFloor.Value;
                if (spendable <= 0f) return;
                if (-raw > spendable) raw = -spendable;
            }

            Rt.AddGold(raw);
        }
    }

    public sealed class AdjustGoldPercentEffect : Effect
    {
        public float Percent;
        public float MaxAbsolute = 500f;

        public AdjustGoldPercentEffect() { }

        public override void Apply()
        {
            float gold = Rt.Gold;
            // Zero or negative gold gives no percentage change.
            if (gold <= 0f) return;
            float delta = gold * Percent * C.EventMagnitude.Value;
            // The cap keeps the sign: gold 10000, Percent -0.08 and magnitude 1 give -800, which
            // becomes -400 with the default cap. This effect does not check GoldFloor.
            if (Mathf.Abs(delta) > MaxAbsolute)
                delta = Mathf.Sign(delta) * MaxAbsolute;
            Rt.AddGold(delta);
        }
    }

    public sealed class AdjustSatisfactionEffect : Effect
    {
        public float Delta;

        public AdjustSatisfactionEffect() { }

        public override void Apply()
        {
            Econ.Satisfaction = Mathf.Clamp01(Econ.Satisfaction + Delta * C.EventMagnitude.Value);
            // Called after the clamped write, so it sees the new satisfaction.
            Population.RecomputeEfficiency();
        }
    }

    public sealed class RunCaravanEffect : Effect
    {
        public float CapacityMultiplier = 2f;
        public string Label = "An unscheduled convoy";

        public RunCaravanEffect() { }

        public override void Apply()
        {
            if (!Trade.RoadsOpen)
                return;

            // Capacity 30 with the default multiplier 2 gives 60.
            int capacity = Mathf.RoundToInt(C.CaravanCapacity.Value * CapacityMultiplier);
            Trade.RunCaravan(capacity, Label);
        }
    }

    public sealed class AnnounceEffect : Effect
    {
        public string Text;
        /// <summary>-1 bad, 0 neutral, +1 good.</summary>
        public int Severity;

        public AnnounceEffect() { }

        public override void Apply()
        {
            Econ.Say(Text, Severity);

            // The message-log post is optional, and a failure there is logged here instead of
            // reaching the rule.
            if (C.EventLogToMessageLog.Value)
            {
                try
                {
                    GUIMessageLog.Message(Text, Vector3.zero, default(Color));
                }
                catch (Exception ex)
                {
                    Log.Ex("AnnounceEffect.Message", ex);
                }
            }
        }
    }
}
