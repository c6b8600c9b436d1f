/*
 * Shocks one commodity's price by a percentage for a set time through Pricing.ApplyShock, using
 * either the given resource or a random one.
 */
using System;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public sealed class AdjustPriceEffect : Effect
    {
        public ResourceType Resource;
        public bool RandomResource;
        public float PercentChange = 0.10f;
        public float DurationSeconds = 60f;

        public AdjustPriceEffect() { }

        public override void Apply()
        {
            ResourceType target = Resource;

            if (RandomResource)
                target = Rt.Commodities[UnityEngine.Random.Range(0, Rt.Commodities.Length)];

            float pct = PercentChange * C.EventMagnitude.Value;
            // PercentChange 0.10 with magnitude 1.5 gives a multiplier of 1.15.
            Pricing.ApplyShock(target, 1f + pct, DurationSeconds);
        }
    }
}
