using System;
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// Live economy state, held globally so every coroutine reads and writes through this single surface.
    /// </summary>
    public static class Econ
    {
        // ---------------------------------------------------------------- identity / storage

        public static readonly Commodity[] Slots = new Commodity[Rt.ResourceSlots];

        public static bool Initialised;

        public static void Init()
        {
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                Commodity c = new Commodity
                {
                    Type = t,
                    Name = Rt.Name(t),
                };
                // Stored at the enum's numeric index, not the loop index, so Get can index
                // directly.
                Slots[(int)t] = c;
            }

            // Gold is not in Rt.Commodities, so it gets its own slot here and is reset separately.
            Commodity gold = new Commodity { Type = ResourceType.gold, Name = "Gold" };
            Slots[(int)ResourceType.gold] = gold;
            // Set before the reset. PriceLoop checks only this flag before pricing.
            Initialised = true;
            ResetForNewGame();
        }

        public static Commodity Get(ResourceType t)
        {
            int i = (int)t;
            // Out-of-range values return null, so every caller must null-check.
            if (i < 0 || i >= Rt.ResourceSlots)
            {
                return null;
            }
            return Slots[i];
        }

        // ---------------------------------------------------------------- population roll-up

        public static int Population;
        public static int HousingCount;
        public static int WorkerCount;
        public static int ResidentCount;
        public static int StorehouseCount;
        public static int KeepCount;
        public static int ProductionBuildingCount;

        /// <summary>Weighted service coverage in 0..1.</summary>
        public static float ServiceCoverage;

        /// <summary>True while the town is in unrest.</summary>
        public static bool InUnrest;

        /// <summary>True while the town is starving.</summary>
        public static bool Starving;

        /// <summary>Accumulated satisfaction so a short starvation does not instantly riot and a short feast does not instantly cure.</summary>
        public static float Satisfaction = 0.7f;

        // ---------------------------------------------------------------- current-day money flows (gold per day, signed)

        public static float TaxPerDay;
        public static float WagesPerDay;
        public static float BuildingUpkeepPerDay;
        public static float MilitaryUpkeepPerDay;
        public static float InterestPerDay;
        public static float TradeIncomePerDay;
        public static float NetGoldPerDay;

        /// <summary>Individual satisfaction drivers.</summary>
        public static float SatFood = 1f;
        public static float SatAle = 1f;
        public static float SatService = 0.5f;
        public static float SatWage = 1f;
        public static float SatTax = 1f;

        /// <summary>The overall efficiency scalar.</summary>
        public static float Efficiency = 1f;

        /// <summary>
        /// Fraction of this tick's wage bill actually paid. 1.0 is the normal case.
        /// </summary>
        public static float WagesPaidFraction = 1f;

        // ---------------------------------------------------------------- schedules

        public static int TicksEconomy;
        public static int TicksPrice;
        public static int TicksPopulation;
        public static int TicksStorage;
        public static int TicksTrade;
        public static int TicksEvent;

        /// <summary>Duration of the last population scan in milliseconds.</summary>
        public static float LastPopulationScanMs;

        /// <summary>Segment time (GameClock.SegmentNow) of the next caravan.</summary>
        public static float NextCaravanAt;

        public static int CaravanCount;
        public static float LastCaravanValue;

        /// <summary>Time of the last fired event, so spawning can cool down instead of spamming.</summary>
        public static float LastEventAt = -99999f;

        // ---------------------------------------------------------------- event feed (newest last)

        public static readonly List<EconEvent> Feed = new List<EconEvent>(64);
        /// <summary>
        /// The list is created with capacity 64, above this cap of 60, so the bounded feed never
        /// has to grow.
        /// </summary>
        private const int MaxFeed = 60;

        public static void Say(string text, int severity)
        {
            // severity: negative = a problem worth noticing, zero = neutral, positive = good news.
            EconEvent ev;
            // Time is stamped in segment time, the same base as NextCaravanAt and LastEventAt.
            ev.Time = GameClock.SegmentNow;
            ev.Text = text;
            ev.Severity = severity;
            Feed.Add(ev);
            if (Feed.Count > MaxFeed)
            {
                // Oldest entries are dropped first, keeping the newest 60 in order.
                Feed.RemoveRange(0, Feed.Count - MaxFeed);
            }

            if (severity < 0)
            {
                Log.Info("[EVENT] " + text);
            }
            else
            {
                Log.Info("[ECON] " + text);
            }
        }

        // ---------------------------------------------------------------- difficulty tie-in (read, never written)

        /// <summary>Game-seconds per in-game day, for converting the per-day rates into per-tick figures.</summary>
        public static float DaySeconds
        {
            // The floor of 1 keeps per-day to per-tick conversions from dividing by zero; 120 s is
            // the default.
            get { return C.DayLengthSeconds != null ? Mathf.Max(1f, C.DayLengthSeconds.Value) : 120f; }
        }

        /// <summary>
        /// Scaling of economy throughput by difficulty, when enabled.
        /// </summary>
        public static float DifficultyMultiplier
        {
            get
            {
                if (C.DifficultyScalingEnabled == null || !C.DifficultyScalingEnabled.Value)
                {
                    return 1f;
                }

                switch (Rt.Difficulty)
                {
                    case DifficultyLevel.Easy: return C.EasyEconomyMultiplier.Value;
                    case DifficultyLevel.Medium: return C.MediumEconomyMultiplier.Value;
                    case DifficultyLevel.Hard: return C.HardEconomyMultiplier.Value;
                    case DifficultyLevel.Brutal: return C.BrutalEconomyMultiplier.Value;
                    // Any difficulty without its own entry runs unscaled.
                    default: return 1f;
                }
            }
        }

        /// <summary>
        /// Wave pressure on civilian demand: grows by the configured percentage for every wave.
        /// </summary>
        public static float WaveDemandMultiplier
        {
            get
            {
                if (C.WaveDemandGrowth == null)
                {
                    return 1f;
                }

                float per = C.WaveDemandGrowth.Value * 0.01f;
                if (per <= 0f)
                {
                    return 1f;
                }

                // Example: 5% growth at wave 8 gives 1.4. Zero or negative growth gives 1 at every
                // wave.
                return 1f + (per * Rt.CurrentWave);
            }
        }

        // ---------------------------------------------------------------- flow ledger API

        /// <summary>
        /// Every resource that enters the city stockpile reports here.
        /// </summary>
        public static void NoteGain(ResourceType t, float units)
        {
            Commodity c = Get(t);
            // Unknown resources and zero or negative amounts are ignored.
            if (c == null || units <= 0f)
            {
                return;
            }

            c.GainedSinceSample += units;
            // The running flow keeps fractions, but the ledger truncates each call. A call of 0.9
            // units adds 0.9 to the flow and 0 to TotalProduced.
            c.TotalProduced += (long)units;
        }

        /// <summary>
        /// Every resource that leaves the city stockpile reports here.
        /// </summary>
        public static void NoteLoss(ResourceType t, float units)
        {
            Commodity c = Get(t);
            if (c == null || units <= 0f)
            {
                return;
            }

            c.LostSinceSample += units;
            c.TotalConsumed += (long)units;
        }

        /// <summary>Reset everything that belongs to one game world.</summary>
        public static void ResetForNewGame()
        {
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                Commodity c = Slots[(int)Rt.Commodities[i]];
                if (c == null)
                {
                    continue;
                }
                c.ResetToBase();
                c.ResetLedger();
            }
            Commodity g = Slots[(int)ResourceType.gold];
            if (g != null)
            {
                g.ResetToBase();
                g.ResetLedger();
            }

            ResidentCount = 0;
            WorkerCount = 0;
            HousingCount = 0;
            Population = 0;
            ProductionBuildingCount = 0;
            KeepCount = 0;
            StorehouseCount = 0;
            ServiceCoverage = 0f;
            Satisfaction = 0.7f;
            // Same starting values as the field initialisers above.
            SatTax = SatWage = SatAle = SatFood = 1f;
            SatService = 0.5f;
            Efficiency = 1f;
            InUnrest = false;
            Starving = false;
            MilitaryUpkeepPerDay = BuildingUpkeepPerDay = WagesPerDay = TaxPerDay = 0f;
            NetGoldPerDay = TradeIncomePerDay = InterestPerDay = 0f;
            WagesPaidFraction = 1f;
            // The first caravan comes one interval after the reset, 75 s by default.
            NextCaravanAt = GameClock.SegmentNow + (C.CaravanIntervalSeconds != null ? C.CaravanIntervalSeconds.Value : 75f);
            CaravanCount = 0;
            LastCaravanValue = 0f;
            // Far in the past, so the first event is never held back by the cooldown.
            LastEventAt = -99999f;
            Feed.Clear();
            TicksEvent = TicksTrade = TicksStorage = TicksPopulation = TicksPrice = TicksEconomy = 0;
        }
    }
}
