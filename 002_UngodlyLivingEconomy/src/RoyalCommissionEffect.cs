using System;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// A ROYAL COMMISSION buys a settlement's surplus WAR GEAR above the trade
    /// reserve floor at a 60% premium over the market price, up to a cap per
    /// commodity.
    /// </summary>
    public sealed class RoyalCommissionEffect : Effect
    {
        public RoyalCommissionEffect() { }

        public override void Apply()
        {
            // A commission pays a premium for war materiel - the margin source.
            float premium = 1.6f;
            int floor = C.TradeReserveFloor.Value;     // don't strip the armoury bare
            int sold = 0;
            float gold = 0f;
            ResourceType[] offered = new ResourceType[] { ResourceType.weapons, ResourceType.lightArmour, ResourceType.heavyArmour };

            for (int i = 0; i < offered.Length; i++)
            {
                Commodity c = Econ.Get(offered[i]);
                if (c == null)
                    continue;

                // Takes half the on-hand stock above the floor, at least one and
                // at most the per-commodity cap.
                int spare = c.Stock - floor;
                if (spare <= 0)
                    continue;

                // With floor 10, stock 40 gives spare 30 and takes the cap of 15. Stock 13 gives
                // spare 3 and takes 1. Stock 11 gives spare 1, whose half rounds to 0 and is
                // raised to 1.
                int take = Mathf.Min(Mathf.Max(1, spare / 2), 15);
                if (take <= 0)
                    continue;

                float pay = take * c.Price * premium;
                Rt.AddStock(offered[i], -take);
                Rt.AddGold(pay);
                // Recorded as trade sales as well as a stock loss, so the trade totals include
                // commission sales.
                c.TotalSold += take;
                c.TotalTradeGold += pay;
                Econ.NoteLoss(offered[i], take);
                sold += take;
                gold += pay;
            }

            string word;
            int severity;
            // Always announces, even when nothing was sold. sold counts pieces across all three
            // commodities, and the gold is rounded only for the message.
            if (sold > 0)
            {
                word = "A royal commission bought " + sold + " pieces of war gear at well above market, paying "
                    + Mathf.RoundToInt(gold) + " gold.";
                severity = 1;
            }
            else
            {
                word = "A royal commission came seeking arms, but the armoury had nothing to spare.";
                severity = 0;
            }

            Econ.Say(word, severity);

            if (C.EventLogToMessageLog.Value)
            {
                try
                {
                    GUIMessageLog.Message(word, Vector3.zero, default(Color));
                }
                catch (Exception ex)
                {
                    Log.Ex("RoyalCommissionEffect.Message", ex);
                }
            }
        }
    }
}
