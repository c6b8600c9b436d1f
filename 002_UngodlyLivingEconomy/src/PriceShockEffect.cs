/*
 * Picks a random commodity, flips a coin for a rise or a fall, draws a strength and a duration,
 * applies the shock through Pricing, then announces it with Econ.Say and, if enabled, in the
 * message log.
 */
using System;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// Sends a randomly chosen commodity's price sharply up or down via the
    /// <see cref="Pricing"/> shock mechanism.
    /// </summary>
    public sealed class PriceShockEffect : Effect
    {
        public PriceShockEffect() { }

        public override void Apply()
        {
            ResourceType target = Rt.Commodities[UnityEngine.Random.Range(0, Rt.Commodities.Length)];
            Commodity c = Econ.Get(target);
            // A resource with no Commodity record gets no shock and no announcement.
            if (c == null)
                return;

            bool spike = UnityEngine.Random.value < 0.5f;
            // Strength is 30% to 70%, multiplied by EventMagnitude, so large magnitudes can exceed
            // 100%.
            float pct  = UnityEngine.Random.Range(0.30f, 0.70f) * C.EventMagnitude.Value;
            float seconds = UnityEngine.Random.Range(60f, 150f);

            // A fall never takes the multiplier below 0.15: pct 0.9 gives 0.1, which is raised to
            // 0.15. A rise has no upper bound.
            Pricing.ApplyShock(target, spike ? 1f + pct : Mathf.Max(0.15f, 1f - pct), seconds);

            string word = spike
                ? "Word from distant markets: " + c.Name.ToLower() + " is suddenly in demand and the price has jumped."
                : "Word from distant markets: " + c.Name.ToLower() + " is glutted abroad and the price has slumped.";
            // The announcement's severity follows the shock's direction.
            Econ.Say(word, spike ? 1 : -1);

            if (C.EventLogToMessageLog.Value)
            {
                try
                {
                    GUIMessageLog.Message(word, Vector3.zero, default(Color));
                }
                catch (Exception ex)
                {
                    Log.Ex("PriceShockEffect.Message", ex);
                }
            }
        }
    }
}
