using System;
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// One commodity in the market: its price, flows, carries, shock state and ledger.
    /// </summary>
    public sealed class Commodity
    {
        // ---------------------------------------------------------------- identity

        public ResourceType Type;
        public string Name;

        // ---------------------------------------------------------------- live state

        /// <summary>Current unit price in native gold.</summary>
        public float Price;

        /// <summary>Where the price is being pulled toward, before smoothing.</summary>
        public float TargetPrice;

        /// <summary>Units produced and consumed per in-game day.</summary>
        public float ProducedPerDay;
        public float ConsumedPerDay;

        /// <summary>Raw units gained and lost since the last sample.</summary>
        public float GainedSinceSample;
        public float LostSinceSample;

        /// <summary>Fractional production carried between ticks.</summary>
        public float YieldCarry;

        /// <summary>Fractional spoilage carried between ticks.</summary>
        public float SpoilCarry;

        /// <summary>Fractional consumption carried between ticks.</summary>
        public float ConsumeCarry;

        public int Capacity;

        // ---------------------------------------------------------------- shock state

        /// <summary>Multiplier contributed by a producer shortage. 1.0 is the normal price.</summary>
        public float ShockMultiplier = 1f;

        /// <summary>Game time at which the shock has fully decayed and the mult returns to 1.</summary>
        public float ShockExpiry;

        public int Stock
        {
            get { return Rt.Stock(Type); }
        }

        public int Target
        {
            get
            {
                // The config is re-read on every access, so live edits apply at once. A missing or
                // non-positive entry becomes 1, so StockRatio never divides by zero.
                RefreshTargetCache();
                return _targetCache;
            }
        }

        private int _targetCache = 1;
        private void RefreshTargetCache()
        {
            // Indexed by (int)Type, so C.TargetStock must cover every slot in use.
            ConfigEntry<int> e = C.TargetStock[(int)Type];
            _targetCache = (e != null && e.Value > 0) ? e.Value : 1;
        }

        public float BasePrice
        {
            get
            {
                ConfigEntry<float> e = C.BasePrice[(int)Type];
                float p = e != null ? e.Value : 1f;
                // Example: base 4 with global scale 1.5 gives 6.
                return p * (C.GlobalPriceScale != null ? C.GlobalPriceScale.Value : 1f);
            }
        }

        public float StockRatio
        {
            get
            {
                int t = Target;
                if (t <= 0)
                {
                    return 1f;
                }
                return Stock / (float)t;
            }
        }

        public bool IsShort
        {
            // Example: target 100 and stock 20 gives ratio 0.2, which is short under the default
            // 0.25 threshold.
            get { return StockRatio < (C.ShortageThreshold != null ? C.ShortageThreshold.Value : 0.25f); }
        }

        public bool IsSurplus
        {
            get { return StockRatio > (C.SurplusThreshold != null ? C.SurplusThreshold.Value : 2f); }
        }

        public float NetFlowPerDay
        {
            get { return ProducedPerDay - ConsumedPerDay; }
        }

        /// <summary>
        /// Merchants quote around the market with a margin, so buying always costs more than the book
        /// price and selling always returns less.
        /// </summary>
        public float SellPrice
        {
            get
            {
                float margin = (C.MerchantMargin != null ? C.MerchantMargin.Value : 20f) * 0.01f;
                // Margin is a percentage. At 20 a price of 10 sells for 8 and buys for 12. The
                // 0.01 floor keeps quotes positive even when the margin is 100 or more.
                return Mathf.Max(0.01f, Price * (1f - margin));
            }
        }

        public float BuyPrice
        {
            get
            {
                float margin = (C.MerchantMargin != null ? C.MerchantMargin.Value : 20f) * 0.01f;
                return Mathf.Max(0.01f, Price * (1f + margin));
            }
        }

        // ---------------------------------------------------------------- trade policy

        public TradePolicy PolicyValue
        {
            get
            {
                ConfigEntry<TradePolicy> e = C.Policy[(int)Type];
                // A missing policy entry means Ignore.
                return e != null ? e.Value : TradePolicy.Ignore;
            }
        }

        // ---------------------------------------------------------------- ledger

        /// <summary>Cumulative figures.</summary>
        public long TotalProduced;
        public long TotalConsumed;
        public long TotalBought;
        public long TotalSold;
        public long TotalSpoiled;
        public long TotalOverflowed;
        public double TotalTradeGold;

        // ---------------------------------------------------------------- helpers

        public void ResetToBase()
        {
            // Resets only the live state. Cumulative figures survive until ResetLedger is called.
            Price = BasePrice;
            TargetPrice = Price;
            ShockMultiplier = 1f;
            ShockExpiry = 0f;
            ProducedPerDay = 0f;
            ConsumedPerDay = 0f;
            GainedSinceSample = 0f;
            LostSinceSample = 0f;
            YieldCarry = 0f;
            SpoilCarry = 0f;
            ConsumeCarry = 0f;
        }

        public void ResetLedger()
        {
            // Cumulative totals go back to zero; price and flow state are left to ResetToBase.
            TotalProduced = TotalConsumed = TotalBought = TotalSold = 0L;
            TotalSpoiled = TotalOverflowed = 0L;
            TotalTradeGold = 0d;
        }
    }
}
