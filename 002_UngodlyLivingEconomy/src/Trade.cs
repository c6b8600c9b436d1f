/*
 * Moves commodities between the settlement's stock and its gold, either on a timed caravan or
 * through direct manual calls. Tick checks the master and trade switches and RoadsOpen, schedules
 * the next caravan through Econ.NextCaravanAt, and then calls RunCaravan. RunCaravan sells first
 * and buys with whatever capacity is left. Every sale or purchase changes stock and gold through
 * Rt, adds to the commodity's running totals and reports the change to Econ with NoteLoss or
 * NoteGain. The manual sell and buy methods take the same path with their own limits, and the
 * quote methods only price a quantity without changing anything.
 */
using UnityEngine;

namespace UngodlyLivingEconomy
{
    public static class Trade
    {
        /// <summary>
        /// Totals for one caravan run. GoldIn and GoldOut leave the tariff out; it is summed
        /// separately in Tariff.
        /// </summary>
        public struct CaravanResult
        {
            public int UnitsSold;
            public int UnitsBought;
            public float GoldIn;
            public float GoldOut;
            public float Tariff;
            public int KindsTraded;
        }

        /// <summary>Trade runs only when roads are open.</summary>
        public static bool RoadsOpen
        {
            // This also returns false when either switch is off, so callers that check only
            // RoadsOpen still respect them. A siege closes the roads only when the siege-blocking
            // setting is on.
            get
            {
                if (!C.MasterEnable.Value || !C.EnableTrade.Value) return false;
                if (C.TradeBlockedDuringSiege.Value && Rt.AttackInProgress) return false;
                return true;
            }
        }

        public static void Tick()
        {
            if (!C.MasterEnable.Value || !C.EnableTrade.Value) return;

            float now = GameClock.SegmentNow;

            // While the roads are closed, the schedule is pushed forward on every tick. The first
            // caravan after they reopen therefore comes a full interval later, not at once.
            if (!RoadsOpen)
            {
                // Push the next caravan out so a short disruption does not stack several of them.
                Econ.NextCaravanAt = now + C.CaravanIntervalSeconds.Value;
                return;
            }

            if (now < Econ.NextCaravanAt) return;

            // The next time is counted from now rather than from the old due time. A late tick
            // shifts every later caravan instead of causing catch-up runs.
            Econ.NextCaravanAt = now + C.CaravanIntervalSeconds.Value;

            RunCaravan(C.CaravanCapacity.Value, "A merchant caravan");
            Econ.TicksTrade++;
        }

        /// <summary>
        /// Process one caravan. Selling happens first — turning a surplus back into gold is the
        /// purpose — then the remaining capacity is spent buying what the settlement lacks.
        /// </summary>
        public static CaravanResult RunCaravan(int capacity, string label)
        {
            var r = new CaravanResult();
            // A capacity of zero or less returns an all-zero result and leaves stock, gold and the
            // daily trade figure untouched.
            if (capacity <= 0) return r;

            // Both loops share room, so units exported reduce what can be imported. With a
            // capacity of 100 and 70 sold, at most 30 can be bought.
            int room = capacity;
            // Turns the percent into a fraction: a setting of 10 gives 0.1.
            float tariffRate = C.TariffPercent.Value * 0.01f;
            int floor = C.TradeReserveFloor.Value;
            float threshold = C.SurplusThreshold.Value;

            // ---- exports ----
            for (int i = 0; i < Rt.Commodities.Length && room > 0; i++)
            {
                var t = Rt.Commodities[i];
                var c = Econ.Get(t);
                if (c == null) continue;
                if (c.PolicyValue != TradePolicy.SellSurplus && c.PolicyValue != TradePolicy.BuyAndSell) continue;

                int stock = c.Stock;
                int keep = c.Target;
                // The amount kept is the larger of the commodity's target and the global reserve
                // floor. With stock 120, target 80 and floor 100, the exportable amount is 20.
                int exportable = stock - Mathf.Max(keep, floor);
                if (exportable <= 0) continue;

                // Send more when the surplus is large, less when it is modest.
                float ratio = c.StockRatio;
                // The whole excess is offered only when the stock ratio is at or above the
                // threshold; below it, half is offered. For example, an exportable 25 below the
                // threshold sends 12, and an exportable 1 sends nothing.
                float willingness = ratio >= threshold ? 1f : 0.5f;
                int toSend = Mathf.FloorToInt(exportable * willingness);
                if (toSend <= 0) continue;

                // The remaining room caps each sale, and the loop stops early once room reaches
                // zero, so commodities later in Rt.Commodities may get no turn.
                int send = Mathf.Min(toSend, room);
                if (send <= 0) continue;

                float price = c.SellPrice;
                float sale = send * price;
                float tax = sale * tariffRate;
                float net = sale;

                Rt.AddStock(t, -send);
                Rt.AddGold(net);
                if (tax > 0f) Rt.AddGold(tax); // tariff paid into the treasury

                room -= send;
                r.UnitsSold += send;
                r.GoldIn += net;
                r.Tariff += tax;
                r.KindsTraded++;

                c.TotalSold += send;
                c.TotalTradeGold += net;
                Econ.NoteLoss(t, send);

                Log.Verbose(label + " bought " + send + " " + c.Name + " at " + price.ToString("F2") + "g for " + net.ToString("F0") + "g.");
            }

            // ---- imports ----
            float gFloor = C.GoldFloor.Value;

            for (int i = 0; i < Rt.Commodities.Length && room > 0; i++)
            {
                var t = Rt.Commodities[i];
                var c = Econ.Get(t);
                if (c == null) continue;
                if (c.PolicyValue != TradePolicy.BuyDeficit && c.PolicyValue != TradePolicy.BuyAndSell) continue;

                int stock = c.Stock;
                int keep = c.Target;
                int deficit = keep - stock;
                if (deficit <= 0) continue;

                int headroom = Storage.HeadroomFor(t);
                if (headroom <= 0) continue;

                float price = c.BuyPrice;
                if (price <= 0f) continue;

                // Spendable gold is worked out again for each commodity because earlier purchases
                // lowered it. Once gold is at or below GoldFloor, the import loop ends instead of
                // moving on to the next commodity.
                float spendable = Rt.Gold - gFloor;
                if (spendable <= 0f) break;

                // Rounds down: spendable 50 at price 3 buys at most 16.
                int affordable = Mathf.FloorToInt(spendable / price);
                if (affordable <= 0) continue;

                // Takes the smallest of the deficit, the room, the storage headroom and what is
                // affordable. Deficit 40, room 30, headroom 25 and affordable 16 give 16.
                int buy = Mathf.Min(Mathf.Min(deficit, room), Mathf.Min(headroom, affordable));
                if (buy <= 0) continue;

                float cost = buy * price;
                float tax = cost * tariffRate;

                Rt.AddGold(-cost);
                Rt.AddStock(t, buy);

                if (tax > 0f) Rt.AddGold(tax); // tariff paid back into the treasury

                room -= buy;
                r.UnitsBought += buy;
                r.GoldOut += cost;
                r.Tariff += tax;
                r.KindsTraded++;

                c.TotalBought += buy;
                c.TotalTradeGold -= cost;
                Econ.NoteGain(t, buy);
                Storage.ClampNow(t);

                Log.Verbose(label + " sold us " + buy + " " + c.Name + " at " + price.ToString("F2") + "g for " + cost.ToString("F0") + "g.");
            }

            // Only a caravan that moved at least one unit counts and sets the daily trade figure.
            // An empty run sets that figure to zero, so it always reflects the latest caravan.
            if (r.UnitsSold > 0 || r.UnitsBought > 0)
            {
                Econ.CaravanCount++;
                Econ.LastCaravanValue = r.GoldIn - r.GoldOut;

                // Present the caravan's net as an equivalent daily figure so the UI line is comparable
                // to the other two income lines rather than showing a single trip's total.
                float every = Mathf.Max(1f, C.CaravanIntervalSeconds.Value);
                // Scales one trip to a day. A trip netting 40 with tariff, a 120-second interval
                // and a 600-second day gives 40 × 5 = 200 a day.
                Econ.TradeIncomePerDay = (r.GoldIn - r.GoldOut + r.Tariff) * (Econ.DaySeconds / every);

                string sign = (r.GoldIn - r.GoldOut) >= 0f ? "+" : string.Empty;
                Econ.Say(label + " traded: sold " + r.UnitsSold + ", bought " + r.UnitsBought
                    + " (" + sign + Mathf.RoundToInt(r.GoldIn - r.GoldOut) + "g)", (r.GoldIn - r.GoldOut) >= 0f ? 1 : 0);
            }
            else
            {
                Econ.TradeIncomePerDay = 0f;
                Log.Verbose(label + " found nothing worth trading.");
            }

            return r;
        }

        // ---------------------------------------------------------------
        // Manual transactions, exposed so callers can trade directly
        // rather than only through caravans.
        // ---------------------------------------------------------------

        public static float QuoteSell(ResourceType t, int units)
        {
            // Quotes ignore the roads, the switches, stock and gold. They return 0 for an unknown
            // commodity or for zero or negative units.
            var c = Econ.Get(t);
            if (c == null || units <= 0) return 0f;
            return units * c.SellPrice;
        }

        public static float QuoteBuy(ResourceType t, int units)
        {
            var c = Econ.Get(t);
            if (c == null || units <= 0) return 0f;
            return units * c.BuyPrice;
        }

        /// <summary>
        /// Keeps back only the global reserve floor, not the commodity's target, and applies no
        /// tariff or caravan capacity. It returns the units actually sold, which may be fewer than
        /// asked for: stock 130, floor 100 and a request of 50 sell 30. A result of 0 means nothing
        /// changed.
        /// </summary>
        public static int SellManual(ResourceType t, int units)
        {
            if (!C.MasterEnable.Value || !C.EnableTrade.Value || !C.AllowManualTrade.Value) return 0;
            if (!RoadsOpen) return 0;
            var c = Econ.Get(t);
            if (c == null || units <= 0) return 0;

            int keep = C.TradeReserveFloor.Value;
            int have = c.Stock - keep;
            if (have <= 0) return 0;

            int sold = Mathf.Min(units, have);
            float gold = sold * c.SellPrice;

            Rt.AddStock(t, -sold);
            Rt.AddGold(gold);
            c.TotalSold += sold;
            c.TotalTradeGold += gold;
            Econ.NoteLoss(t, sold);

            Econ.Say("Sold " + sold + " " + c.Name + " for " + Mathf.RoundToInt(gold) + "g.", 0);
            return sold;
        }

        /// <summary>
        /// Ignores the commodity's target and deficit. Only the requested units, the gold above
        /// GoldFloor and the storage headroom limit it, and no tariff is charged. It returns the
        /// units bought, or 0 when nothing changed.
        /// </summary>
        public static int BuyManual(ResourceType t, int units)
        {
            if (!C.MasterEnable.Value || !C.EnableTrade.Value || !C.AllowManualTrade.Value) return 0;
            if (!RoadsOpen) return 0;
            var c = Econ.Get(t);
            if (c == null || units <= 0) return 0;

            float price = c.BuyPrice;
            if (price <= 0f) return 0;

            float spendable = Rt.Gold - C.GoldFloor.Value;
            if (spendable <= 0f) return 0;

            int affordable = Mathf.FloorToInt(spendable / price);
            int headroom = Storage.HeadroomFor(t);
            int bought = Mathf.Min(units, Mathf.Min(affordable, headroom));
            if (bought <= 0) return 0;

            float cost = bought * price;
            Rt.AddGold(-cost);
            Rt.AddStock(t, bought);
            c.TotalBought += bought;
            c.TotalTradeGold -= cost;
            Econ.NoteGain(t, bought);
            Storage.ClampNow(t);

            Econ.Say("Bought " + bought + " " + c.Name + " for " + Mathf.RoundToInt(cost) + "g.", 0);
            return bought;
        }
    }
}
