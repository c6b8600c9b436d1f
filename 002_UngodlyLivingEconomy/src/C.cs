/*
 * Declares every tunable setting of the mod as a public static ConfigEntry field and binds them
 * all in one pass through Build. Each field stays null until Build runs, so Build has to be called
 * with the BepInEx ConfigFile before anything reads a field's Value. Build calls Cfg.Begin once,
 * then works through sixteen sections in order, giving each entry a section constant, a key
 * string, a default and player-facing text. Four per-good arrays are filled by looping over
 * Rt.Commodities, taking defaults from the private DefaultsFor table and building keys from the
 * ResourceType member name. The class holds no state beyond these fields.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// Central configuration. Every knob every other file reads goes through <see cref="C"/>.
    ///
    /// Descriptions are written for a player who has never opened a config file before, so that an
    /// ordinary user can tune their own economy without having to understand the code.
    /// </summary>
    public static class C
    {
        /// <summary>
        /// Section names passed as the first argument of every Cfg call in Build. The two-digit
        /// prefix makes string order match the numbering, so "10 - Trade and Caravans" sorts after
        /// "09 - Storage and Spoilage" and not after "1". Editing one of these strings moves every
        /// entry of that section under a new heading, and values a player saved under the old
        /// heading are no longer picked up.
        /// </summary>
        const string S01 = "01 - General";
        const string S02 = "02 - Simulation Timing";
        const string S03 = "03 - Prices";
        const string S04 = "04 - Supply and Demand";
        const string S05 = "05 - Production";
        const string S06 = "06 - Population and Needs";
        const string S07 = "07 - Wages and Labour";
        const string S08 = "08 - Taxation and Treasury";
        const string S09 = "09 - Storage and Spoilage";
        const string S10 = "10 - Trade and Caravans";
        const string S11 = "11 - Economic Events";
        const string S12 = "12 - Siege Economy";
        const string S13 = "13 - Difficulty Scaling";
        const string S14 = "14 - Interface";
        const string S15 = "15 - Diagnostics";
        /// <summary>
        /// Used only by the five Link entries, which are declared among the section 06 fields but
        /// bound under this heading at the end of Build.
        /// </summary>
        const string S16 = "16 - Cross-Mod Link";

        // ---------------------------------------------------------------- 01 - General

        public static ConfigEntry<bool> MasterEnable;
        /// <summary>
        /// Per-subsystem switches, each bound in Build with a default of true. Each is its own
        /// entry, so switching one off leaves the others' stored values alone; their descriptions
        /// place all of them beneath MasterEnable.
        /// </summary>
        public static ConfigEntry<bool> EnablePricing;
        public static ConfigEntry<bool> EnableProduction;
        public static ConfigEntry<bool> EnablePopulation;
        public static ConfigEntry<bool> EnableWages;
        public static ConfigEntry<bool> EnableTaxation;
        public static ConfigEntry<bool> EnableStorage;
        public static ConfigEntry<bool> EnableTrade;
        public static ConfigEntry<bool> EnableEvents;
        public static ConfigEntry<bool> EnableSiegeEconomy;
        /// <summary>
        /// Bound with Cfg.Enum and defaulting to LogVerbosity.Normal; the description names Normal,
        /// Verbose, Errors and Off as the choices a player sees.
        /// </summary>
        public static ConfigEntry<LogVerbosity> LogLevel;

        // ------------------------------------------------------- 02 - Simulation Timing

        public static ConfigEntry<MecSegmentChoice> MecSegment;
        /// <summary>
        /// Bound with a default of 0.14285715 seconds. By its description it only matters when
        /// MecSegment is set to SlowUpdate, and it has no effect under the default GameClockManual.
        /// </summary>
        public static ConfigEntry<float> MecSlowUpdateRate;
        /// <summary>
        /// Defaults to false; the description ties its cost to the profiler window being open.
        /// </summary>
        public static ConfigEntry<bool> MecProfilerTags;
        /// <summary>
        /// Intervals in game seconds, bound with defaults of 2, 3, 5, 10, 5 and 20 in declaration
        /// order. PopulationTickSeconds is described as the most expensive pass, which is why it
        /// gets the longer default.
        /// </summary>
        public static ConfigEntry<float> EconomyTickSeconds;
        public static ConfigEntry<float> PriceTickSeconds;
        public static ConfigEntry<float> PopulationTickSeconds;
        public static ConfigEntry<float> StorageTickSeconds;
        public static ConfigEntry<float> TradeTickSeconds;
        public static ConfigEntry<float> EventTickSeconds;
        /// <summary>
        /// An int entry, defaulting to 40 with a range of 4 to 500. Per its description, a
        /// 300-building town at the default takes about eight frames (300 / 40 = 7.5, rounded up)
        /// to finish one scan.
        /// </summary>
        public static ConfigEntry<int> ScanBuildingsPerFrame;
        /// <summary>
        /// The unit behind every "per day" setting in this class. At the default of 120 s,
        /// FoodPerPopPerDay 0.5 reads as half a unit of food per head every 120 seconds of game
        /// time. Halving this to 60 doubles every daily rate while keeping their ratios.
        /// </summary>
        public static ConfigEntry<float> DayLengthSeconds;

        // --------------------------------------------------------------------- 03 - Prices

        public static ConfigEntry<PriceModel> Model;
        /// <summary>
        /// Defaults to 1 and is described as multiplying every BasePrice together. For example, at
        /// 1.5 wood's base of 2 would read as 3 gold.
        /// </summary>
        public static ConfigEntry<float> GlobalPriceScale;
        /// <summary>
        /// Both limits are relative to a good's base price. With food's base of 4, the default
        /// floor of 0.35 and ceiling of 3 correspond to 1.4 and 12 gold.
        /// </summary>
        public static ConfigEntry<float> PriceFloorMultiplier;
        public static ConfigEntry<float> PriceCeilingMultiplier;
        /// <summary>
        /// Half-life semantics: a price at 10 heading for 20 would sit near 15 after one half-life
        /// (8 s by default) and near 17.5 after two. The range passed starts at 0, which the
        /// description treats as an instant snap.
        /// </summary>
        public static ConfigEntry<float> PriceSmoothingHalfLife;
        /// <summary>
        /// Indexed by (int)ResourceType and sized by Rt.ResourceSlots. Build fills only the slots
        /// of types listed in Rt.Commodities, so any other index stays null here. A ResourceType
        /// whose integer value is not below Rt.ResourceSlots would throw IndexOutOfRangeException
        /// during Build. readonly fixes the array reference only; its elements are assigned in
        /// Build.
        /// </summary>
        public static readonly ConfigEntry<float>[] BasePrice = new ConfigEntry<float>[Rt.ResourceSlots];

        // ------------------------------------------------------- 04 - Supply and Demand

        public static ConfigEntry<float> GlobalElasticity;
        /// <summary>
        /// Defaults of 1 for scarcity and 0.5 for abundance, so by default a shortage moves price
        /// harder than a glut of the same relative size.
        /// </summary>
        public static ConfigEntry<float> ScarcityStrength;
        public static ConfigEntry<float> AbundanceStrength;
        /// <summary>
        /// Described as used only by the StockAndFlow price model; under Fixed or StockRatio it has
        /// no stated effect.
        /// </summary>
        public static ConfigEntry<float> FlowInfluence;
        /// <summary>
        /// Averaging window for production and consumption rates, defaulting to 30 s with a lower
        /// bound of 2, so flow is always smoothed over at least two seconds.
        /// </summary>
        public static ConfigEntry<float> FlowHalfLife;
        /// <summary>
        /// Both thresholds are multiples of a good's reserve target. With food's target of 200, the
        /// defaults mark a shortage below 50 (0.25 x 200) and a surplus above 400 (2 x 200).
        /// </summary>
        public static ConfigEntry<float> ShortageThreshold;
        public static ConfigEntry<float> SurplusThreshold;
        /// <summary>
        /// Same indexing and fill rule as BasePrice; each slot's default comes from
        /// DefaultsFor(t).Target.
        /// </summary>
        public static readonly ConfigEntry<int>[] TargetStock = new ConfigEntry<int>[Rt.ResourceSlots];

        // -------------------------------------------------------------- 05 - Production

        public static ConfigEntry<float> GlobalYieldMultiplier;
        /// <summary>
        /// Defaults to 1 and is described as scaling work progress only, not walking time.
        /// </summary>
        public static ConfigEntry<float> GlobalSpeedMultiplier;
        /// <summary>
        /// Two independent toggles, both defaulting to true; the descriptions suggest turning one
        /// off if the combined effect feels too harsh.
        /// </summary>
        public static ConfigEntry<bool> EfficiencyAffectsYield;
        public static ConfigEntry<bool> EfficiencyAffectsSpeed;
        /// <summary>
        /// Bounds on worker efficiency, defaulting to 0.4 and 1.35. They are bound as separate
        /// entries and can be set independently.
        /// </summary>
        public static ConfigEntry<float> MinEfficiency;
        public static ConfigEntry<float> MaxEfficiency;
        public static ConfigEntry<bool> DiminishingReturns;
        /// <summary>
        /// Start is a multiple of the reserve target and floor is a fraction of normal yield. With
        /// wood's target of 150 and a start of 2, tapering would begin above 300 wood, and output
        /// would never fall below a quarter of normal at the default floor.
        /// </summary>
        public static ConfigEntry<float> DiminishingStart;
        public static ConfigEntry<float> DiminishingFloor;
        /// <summary>
        /// The toggle gates the size entry below it. Per its description the bonus stacks
        /// multiplicatively, so a global yield of 2 with the default 0.25 bonus gives 2 x 1.25 =
        /// 2.5.
        /// </summary>
        public static ConfigEntry<bool> UpgradedBuildingBonusEnabled;
        public static ConfigEntry<float> UpgradedBuildingBonus;
        /// <summary>
        /// Same indexing and fill rule as BasePrice, but every good defaults to 1 and DefaultsFor
        /// is not consulted.
        /// </summary>
        public static readonly ConfigEntry<float>[] YieldMultiplier = new ConfigEntry<float>[Rt.ResourceSlots];

        // --------------------------------------------------- 06 - Population and Needs

        public static ConfigEntry<float> FoodPerPopPerDay;
        /// <summary>
        /// Per-head daily demand, defaulting to 0.5 food, 0.12 ale and 0.08 wood. A population of
        /// 100 would therefore draw 50 food, 12 ale and 8 wood per day.
        /// </summary>
        public static ConfigEntry<float> AlePerPopPerDay;
        public static ConfigEntry<float> WoodPerPopPerDay;
        /// <summary>
        /// Defaults to true; its description makes the satisfaction hit grow the longer food demand
        /// goes unmet.
        /// </summary>
        public static ConfigEntry<bool> StarvationEnabled;
        /// <summary>
        /// The five weights default to 0.40, 0.15, 0.20, 0.15 and 0.10, which add up to 1.0. Their
        /// descriptions say only their relative sizes matter, so doubling all five changes nothing.
        /// </summary>
        public static ConfigEntry<float> SatisfactionFoodWeight;
        public static ConfigEntry<float> SatisfactionAleWeight;
        public static ConfigEntry<float> SatisfactionServiceWeight;
        public static ConfigEntry<float> SatisfactionWageWeight;
        public static ConfigEntry<float> SatisfactionTaxWeight;
        /// <summary>
        /// Mood half-life, defaulting to 25 s. By the same half-life rule as price smoothing,
        /// satisfaction would cover about three quarters of a gap after 50 s.
        /// </summary>
        public static ConfigEntry<float> SatisfactionHalfLife;
        /// <summary>
        /// Declared among the section 06 fields, but bound under S16 with the keys LinkEnable,
        /// LinkPublish, AiToMood, WavesToMood and LinkMaxEffect.
        /// </summary>
        public static ConfigEntry<bool> LinkEnable;
        public static ConfigEntry<bool> LinkPublish;
        public static ConfigEntry<float> LinkAiToMood;
        public static ConfigEntry<float> LinkWavesToMood;
        public static ConfigEntry<float> LinkMaxEffect;

        /// <summary>
        /// Bound under the key "UnrestSeverity", not the field name; the key string is what names
        /// the entry in the config file. Defaults to UnrestSeverity.Standard.
        /// </summary>
        public static ConfigEntry<UnrestSeverity> Unrest;
        /// <summary>
        /// Satisfaction is treated as a 0 to 1 value here. The default of 0.35 means penalties
        /// start once mood drops below 35%.
        /// </summary>
        public static ConfigEntry<float> UnrestThreshold;
        /// <summary>
        /// Growth requires both the toggle and satisfaction at or above 0.70, and is spaced at
        /// least 90 s apart by default, one house per interval according to the description.
        /// </summary>
        public static ConfigEntry<bool> AutoUpgradeHousing;
        public static ConfigEntry<float> AutoUpgradeSatisfaction;
        public static ConfigEntry<float> AutoUpgradeIntervalSeconds;

        // ------------------------------------------------ 07 - Wages and Labour

        public static ConfigEntry<float> WagePerWorkerPerDay;
        /// <summary>
        /// Daily wage per worker and per resident, defaulting to 1.2 and 0.2 gold. For example, 20
        /// workers and 50 residents would cost 24 + 10 = 34 gold per day.
        /// </summary>
        public static ConfigEntry<float> WagePerResidentPerDay;
        /// <summary>
        /// A multiple of WagePerWorkerPerDay, so the default 1.0 with the default wage puts the
        /// fair level at 1.2 gold per worker per day.
        /// </summary>
        public static ConfigEntry<float> WageFairLevel;
        /// <summary>
        /// The two settings are alternatives: per their descriptions, UnpaidEfficiencyPenalty
        /// applies only while UnpaidWagesStopWork is false.
        /// </summary>
        public static ConfigEntry<bool> UnpaidWagesStopWork;
        public static ConfigEntry<float> UnpaidEfficiencyPenalty;

        // ----------------------------------------------- 08 - Taxation and Treasury

        public static ConfigEntry<float> TaxRate;
        /// <summary>
        /// Described as scaling how fast net income reaches the treasury, not how large it is.
        /// </summary>
        public static ConfigEntry<float> GoldAccrualMultiplier;
        /// <summary>
        /// Integer bounds on the treasury, defaulting to -500 and 999999. The floor is restricted
        /// to values at or below 0, and the ceiling to values from 1000 to 999999.
        /// </summary>
        public static ConfigEntry<int> GoldFloor;
        public static ConfigEntry<int> GoldCeiling;
        /// <summary>
        /// Separate upkeep multipliers for buildings and squads, both defaulting to 1; 0 is within
        /// range for either.
        /// </summary>
        public static ConfigEntry<float> BuildingUpkeepMultiplier;
        public static ConfigEntry<float> MilitaryUpkeepMultiplier;
        /// <summary>
        /// A percentage of outstanding debt per day. At the default 5, a 1000 gold debt would
        /// accrue 50 gold per day.
        /// </summary>
        public static ConfigEntry<bool> DebtInterestEnabled;
        public static ConfigEntry<float> DebtInterestPerDay;
        /// <summary>
        /// The maximum is a fraction of normal tax. At the default 0.5, a town that would collect
        /// 40 gold could reach 60.
        /// </summary>
        public static ConfigEntry<bool> ProsperityBonusEnabled;
        public static ConfigEntry<float> ProsperityBonusMax;

        // ------------------------------------------- 09 - Storage and Spoilage

        public static ConfigEntry<bool> CapacityEnabled;
        /// <summary>
        /// Capacity is counted per good. By the descriptions, a town with its keep and two
        /// storehouses would hold 250 + 300 + 2 x 200 = 950 of each good at the defaults.
        /// </summary>
        public static ConfigEntry<int> BaseCapacity;
        public static ConfigEntry<int> CapacityPerStorehouse;
        public static ConfigEntry<int> CapacityPerKeep;
        /// <summary>
        /// A percentage of the excess over the cap, applied each storage tick. At 50, an overflow
        /// of 100 units would shrink to 50 after one tick and 25 after the next.
        /// </summary>
        public static ConfigEntry<float> OverflowLossPercent;
        /// <summary>
        /// The global multiplier scales every per-good rate in SpoilPercentPerDay; per its
        /// description, 0 stops all rot whatever the per-good values are.
        /// </summary>
        public static ConfigEntry<bool> SpoilageEnabled;
        public static ConfigEntry<float> GlobalSpoilageMultiplier;
        /// <summary>
        /// Same indexing and fill rule as BasePrice; defaults come from DefaultsFor(t).SpoilPerDay
        /// as a percent per day.
        /// </summary>
        public static readonly ConfigEntry<float>[] SpoilPercentPerDay = new ConfigEntry<float>[Rt.ResourceSlots];

        // ------------------------------------------- 10 - Trade and Caravans

        public static ConfigEntry<float> CaravanIntervalSeconds;
        /// <summary>
        /// The capacity total is shared across everything a caravan buys and sells. At the default
        /// 60, selling 40 units would leave 20 for buying on the same visit.
        /// </summary>
        public static ConfigEntry<int> CaravanCapacity;
        /// <summary>
        /// A percentage spread on each side of the market price. At the default 20 and a market
        /// price of 10, the player would sell at 8 and buy at 12.
        /// </summary>
        public static ConfigEntry<float> MerchantMargin;
        /// <summary>
        /// Defaults to 0 and is collected on transaction value. On a 100 gold trade at 10, 10 gold
        /// would reach the treasury.
        /// </summary>
        public static ConfigEntry<float> TariffPercent;
        /// <summary>
        /// TradeReserveFloor is an absolute unit count, not a multiple of target; at the default
        /// 10, caravans never take a good below 10 units.
        /// </summary>
        public static ConfigEntry<bool> TradeBlockedDuringSiege;
        public static ConfigEntry<int> TradeReserveFloor;
        public static ConfigEntry<bool> AllowManualTrade;
        /// <summary>
        /// Same indexing and fill rule as BasePrice; each slot's default is DefaultsFor(t).Pol, a
        /// TradePolicy.
        /// </summary>
        public static readonly ConfigEntry<TradePolicy>[] Policy = new ConfigEntry<TradePolicy>[Rt.ResourceSlots];

        // ---------------------------------------------- 11 - Economic Events

        public static ConfigEntry<float> EventChancePerCheck;
        /// <summary>
        /// The cooldown sits on top of EventChancePerCheck. With a 120 s cooldown and 20 s checks,
        /// at least five checks pass between two events whatever the dice say.
        /// </summary>
        public static ConfigEntry<float> EventCooldownSeconds;
        /// <summary>
        /// Scales the strength of every event; the nine toggles below it switch each event kind on
        /// or off separately, all defaulting to true.
        /// </summary>
        public static ConfigEntry<float> EventMagnitude;
        public static ConfigEntry<bool> EventFamine;
        public static ConfigEntry<bool> EventBumperHarvest;
        public static ConfigEntry<bool> EventMerchantConvoy;
        public static ConfigEntry<bool> EventPriceShock;
        public static ConfigEntry<bool> EventFestival;
        public static ConfigEntry<bool> EventMineCollapse;
        public static ConfigEntry<bool> EventRefugees;
        public static ConfigEntry<bool> EventBanditToll;
        public static ConfigEntry<bool> EventRoyalCommission;
        /// <summary>
        /// Only decides where events are reported. By its description, events still appear in the
        /// mod's own feed and the BepInEx log when it is off.
        /// </summary>
        public static ConfigEntry<bool> EventLogToMessageLog;

        // -------------------------------------------------- 12 - Siege Economy

        public static ConfigEntry<bool> ProductionPausedDuringSiege;
        /// <summary>
        /// Described as applying only while ProductionPausedDuringSiege is false.
        /// </summary>
        public static ConfigEntry<float> SiegeProductionMultiplier;
        /// <summary>
        /// Defaults to false, which matches the game's own freeze of income during an attack as
        /// described.
        /// </summary>
        public static ConfigEntry<bool> SiegeGoldFlows;
        /// <summary>
        /// Per-wave amounts in gold and units. WarLevyPerWave and both repair costs default to 0,
        /// so only plunder and the morale hit act out of the box.
        /// </summary>
        public static ConfigEntry<float> WarLevyPerWave;
        public static ConfigEntry<float> VictoryPlunderGold;
        public static ConfigEntry<float> PostSiegeRepairWood;
        public static ConfigEntry<float> PostSiegeRepairStone;
        public static ConfigEntry<float> SiegeSatisfactionHit;

        // -------------------------------------------- 13 - Difficulty Scaling

        public static ConfigEntry<bool> DifficultyScalingEnabled;
        /// <summary>
        /// Yield multipliers per game difficulty, defaulting to 1.25, 1, 0.85 and 0.7, and
        /// described as applying only while DifficultyScalingEnabled is true.
        /// </summary>
        public static ConfigEntry<float> EasyEconomyMultiplier;
        public static ConfigEntry<float> MediumEconomyMultiplier;
        public static ConfigEntry<float> HardEconomyMultiplier;
        public static ConfigEntry<float> BrutalEconomyMultiplier;
        /// <summary>
        /// A percent added to population demand per wave survived; 0 keeps demand flat for the
        /// whole game.
        /// </summary>
        public static ConfigEntry<float> WaveDemandGrowth;

        // ------------------------------------------------ 14 - Interface

        public static ConfigEntry<KeyCode> GuiKey;
        /// <summary>
        /// Described as using the game's developer pause flag, separate from the normal pause.
        /// </summary>
        public static ConfigEntry<bool> GuiPauseWhenOpen;
        /// <summary>
        /// Width and height are in pixels before GuiScale is applied. At scale 1.5 the default 1080
        /// x 700 window would draw at 1620 x 1050.
        /// </summary>
        public static ConfigEntry<float> GuiScale;
        public static ConfigEntry<int> GuiWidth;
        public static ConfigEntry<int> GuiHeight;
        public static ConfigEntry<bool> GuiShowStatus;
        /// <summary>
        /// The overlay is off by default; HudCorner, HudRows, HudShowPrices and HudShowFlows
        /// describe how it looks once turned on.
        /// </summary>
        public static ConfigEntry<bool> HudOverlay;
        public static ConfigEntry<OverlayCorner> HudCorner;
        /// <summary>
        /// Range 1 to 12 with a default of 12, which matches the twelve explicit rows in
        /// DefaultsFor.
        /// </summary>
        public static ConfigEntry<int> HudRows;
        public static ConfigEntry<bool> HudShowPrices;
        public static ConfigEntry<bool> HudShowFlows;

        // --------------------------------------------- 15 - Diagnostics

        public static ConfigEntry<bool> DiagOverlay;
        /// <summary>
        /// Diagnostic switches. DiagOverlay is bound under the key "DiagnosticsOverlay", not its
        /// field name.
        /// </summary>
        public static ConfigEntry<bool> SelfAuditOnStart;
        /// <summary>
        /// Defaults to true; its description says loading a save resumes prices, satisfaction and
        /// event timers instead of resetting them.
        /// </summary>
        public static ConfigEntry<bool> PersistEconomyState;

        // ---------------------------------------------- helpers

        struct CommodityDefaults
        {
            /// <summary>
            /// Plain value bag for one good's defaults, used only inside this class. Flavour is
            /// appended to both that good's base price and its trade policy descriptions, so one
            /// sentence explains the good in two places.
            /// </summary>
            public float Price; public int Target; public float SpoilPerDay; public TradePolicy Pol; public string Flavour;
        }

        /// <summary>
        /// Shorthand constructor that keeps each row of the DefaultsFor switch to one line.
        /// Arguments go in the order price, reserve target, spoil percent per day, trade policy and
        /// flavour text.
        /// </summary>
        static CommodityDefaults D(float price, int target, float spoil, TradePolicy pol, string flavour)
        {
            // CommodityDefaults is a struct, so each call returns a fresh value and no row shares
            // state with another.
            return new CommodityDefaults { Price = price, Target = target, SpoilPerDay = spoil, Pol = pol, Flavour = flavour };
        }

        /// <summary>
        /// Per-good defaults: base price, reserve target, spoilage per day, trade policy and the
        /// explanatory text shared by that good's settings.
        /// </summary>
        static CommodityDefaults DefaultsFor(ResourceType t)
        {
            // Twelve goods have explicit rows. Any other ResourceType falls to the default row, so
            // a new member added to the enum and to Rt.Commodities still gets working settings,
            // just with generic defaults and no flavour text.
            switch (t)
            {
                // Wood and stone have zero spoilage and BuyAndSell policy. Wood's lower target
                // (150 against stone's 120 plus stone's higher price) keeps it the cheapest bulk
                // good apart from grain.
                case ResourceType.wood:  return D(2f, 150, 0f,    TradePolicy.BuyAndSell,
                    "Wood is your bread-and-butter build material and never rots, so it is a safe thing to stockpile and a reliable thing to sell.");
                case ResourceType.stone: return D(3f, 120, 0f,    TradePolicy.BuyAndSell,
                    "Stone is slow to gather and walls eat it, so a high reserve target keeps caravans buying it in rather than selling it off.");
                // Iron and the three war goods default to BuyDeficit, so caravans top them up but
                // never sell them unless the policy is changed.
                case ResourceType.iron:  return D(6f, 80, 0f,     TradePolicy.BuyDeficit,
                    "Iron gates every weapon and every suit of armour. Buying the shortfall is usually smarter than selling the surplus.");
                // Food has the largest reserve target (200) and the highest spoilage (4% per day)
                // of all twelve rows.
                case ResourceType.food:  return D(4f, 200, 4f,    TradePolicy.BuyDeficit,
                    "Food is what your population actually eats. It spoils, so hoarding it is wasteful; the reserve target is large because running out causes unrest.");
                // Grain, flour, skins and hops default to SellSurplus and each spoils at a nonzero
                // rate between 1 and 3 percent per day.
                case ResourceType.grain: return D(2f, 120, 2f,    TradePolicy.SellSurplus,
                    "Grain is an intermediate: farms make it, mills turn it into flour. Selling the excess turns a dead stockpile into gold.");
                case ResourceType.flour: return D(3f, 80, 3f,     TradePolicy.SellSurplus,
                    "Flour sits between the mill and the bakery. If it piles up your bakeries are the bottleneck, not your farms.");
                case ResourceType.skins: return D(5f, 60, 1f,     TradePolicy.SellSurplus,
                    "Skins come off pig farms and feed the tannery. They are a decent cash crop when your armourers are idle.");
                case ResourceType.hops:  return D(3f, 60, 2f,     TradePolicy.SellSurplus,
                    "Hops exist to become ale. Any hops you are not brewing are better off sold.");
                case ResourceType.ale:   return D(8f, 60, 1f,     TradePolicy.BuyAndSell,
                    "Ale is a luxury: it lifts satisfaction rather than keeping anyone alive. It sells well, so there is a real choice between drinking it and banking it.");
                // The war goods carry the highest prices and lowest targets: 25, 30 and 55 gold
                // against targets of 40, 30 and 20.
                case ResourceType.weapons: return D(25f, 40, 0f,  TradePolicy.BuyDeficit,
                    "Weapons are expensive war materiel. Selling them to raise gold is almost always a mistake right before a wave.");
                case ResourceType.lightArmour: return D(30f, 30, 0f, TradePolicy.BuyDeficit,
                    "Light armour is the cheaper protection tier. Buying the gap is a fast way to field troops you could not otherwise equip.");
                // Heavy armour's 55 gold base price is the highest of any row and its target of 20
                // is the lowest.
                case ResourceType.heavyArmour: return D(55f, 20, 0f, TradePolicy.BuyDeficit,
                    "Heavy armour is the single most valuable thing your town makes. Keep a small reserve and never let caravans drain it.");
                // Fallback for any type without a row: price 1, target 50, no spoilage, Ignore
                // policy and no flavour text, so its descriptions end after the generic sentence.
                default:                 return D(1f, 50, 0f,     TradePolicy.Ignore, string.Empty);
            }
        }

        /// <summary>Declares every setting.</summary>
        public static void Build(ConfigFile file)
        {
            // Called once, ahead of every Cfg entry declaration in Build, with the same ConfigFile
            // the entries are declared against.
            Cfg.Begin(file);

            // -- 01 - General --
            MasterEnable = Cfg.Bool(S01, "MasterEnable", true, "Master Enable",
                "The single on/off switch for the whole mod. Turn this OFF and Reignfall's economy goes back to exactly how it shipped: flat gold trickle, no prices, no population needs, no trade. Handy for comparing a modded run against a vanilla one without uninstalling anything.");
            // Every Bool entry in this section defaults to true. The key string, such as
            // "EnablePricing", identifies the stored value; renaming it would orphan what a player
            // already saved.
            EnablePricing = Cfg.Bool(S01, "EnablePricing", true, "Living Prices",
                "Gives all twelve goods a real price that moves with how much of them you have. Scarce goods get dear, gluts get cheap. Turn this OFF and everything trades at a flat rate forever, which makes caravans predictable but dull.");
            EnableProduction = Cfg.Bool(S01, "EnableProduction", true, "Production Overhaul",
                "Lets section 05 change how fast your workers produce and how much each delivery is worth. With this OFF your farms, mines and workshops behave exactly like stock Reignfall.");
            EnablePopulation = Cfg.Bool(S01, "EnablePopulation", true, "Population Needs",
                "Makes your townsfolk actually eat, drink and judge you. Food and ale get consumed, satisfaction rises and falls, and unhappy towns work slower and pay less tax. OFF means your population is pure decoration, as in vanilla.");
            EnableWages = Cfg.Bool(S01, "EnableWages", true, "Wages",
                "Your workers and residents draw a wage from the treasury every day. This is the main new gold drain in the mod. Turn it OFF if you want the economy's depth without the payroll pressure.");
            EnableTaxation = Cfg.Bool(S01, "EnableTaxation", true, "Taxation and Treasury",
                "Replaces the stock flat gold trickle with a tax system that responds to how happy and prosperous your town is, plus optional interest on debt. OFF restores vanilla's 'income times 0.05 per second' behaviour exactly.");
            EnableStorage = Cfg.Bool(S01, "EnableStorage", true, "Storage and Spoilage",
                "Turns your storehouses into real warehouses with a capacity limit, and lets perishable goods rot. This is the setting that stops you from banking 900,000 grain and never thinking about food again.");
            EnableTrade = Cfg.Bool(S01, "EnableTrade", true, "Trade Caravans",
                "Merchant caravans visit on a timer, buying your surplus and selling you what you are short of, at live market prices. This is how you turn goods into gold and gold into goods.");
            EnableEvents = Cfg.Bool(S01, "EnableEvents", true, "Economic Events",
                "Random economic happenings: famines, bumper harvests, price shocks, bandit tolls, festivals. They keep long games from settling into a flat routine. OFF makes the economy fully predictable.");
            EnableSiegeEconomy = Cfg.Bool(S01, "EnableSiegeEconomy", true, "Siege Economy",
                "Applies section 12's wartime rules: production during attacks, war levies, plunder after a won wave, and repair costs. OFF means sieges have no economic consequence at all beyond what vanilla does.");
            // Enum entries pass the enum value itself as the default, here LogVerbosity.Normal,
            // and carry no trailing numeric or unit arguments.
            LogLevel = Cfg.Enum<LogVerbosity>(S01, "LogLevel", LogVerbosity.Normal, "Log Detail",
                "How chatty the mod is in the BepInEx console and LogOutput.log. 'Normal' reports events, caravans and any problems. 'Verbose' also reports every tick's prices and flows, which is great for tuning and very noisy for play. 'Errors' only speaks up when something breaks. 'Off' stays silent.");

            // -- 02 - Simulation Timing --
            MecSegment = Cfg.Enum<MecSegmentChoice>(S02, "MecSegment", MecSegmentChoice.GameClockManual, "Coroutine Clock",
                "Which clock the economy's coroutines run on. 'GameClockManual' is the right answer and the default: it follows Reignfall's own TimeManager, so the economy pauses when you pause and speeds up when you fast-forward. 'Update' ignores pause entirely. 'RealtimeUpdate' ignores pause and fast-forward both. 'SlowUpdate' is a cheap low-frequency tick that still ignores pause. Change this only if you are diagnosing something.");
            // Each Cfg.Float call ends with a number and a unit suffix such as " s" or "x".
            // Cfg.Int calls end with only the suffix, and Cfg.Bool, Cfg.Enum and Cfg.Key calls
            // with neither.
            MecSlowUpdateRate = Cfg.Float(S02, "MecSlowUpdateRate", 0.14285715f, 0.008f, 1f, "Slow Segment Interval",
                "How often MEC's SlowUpdate segment ticks, in seconds. Only matters if you switched the Coroutine Clock to SlowUpdate. Smaller is more responsive and slightly more expensive.", 0.001f, " s");
            MecProfilerTags = Cfg.Bool(S02, "MecProfilerTags", false, "Profiler Tags",
                "Tags every economy coroutine individually in Unity's profiler. Only useful if you are actually profiling the game; leave it OFF for normal play as it costs a little performance whenever the profiler window is open.");
            // Defaults to 2 s, with a range of 0.25 to 30 and a trailing step of 0.25.
            EconomyTickSeconds = Cfg.Float(S02, "EconomyTickSeconds", 2f, 0.25f, 30f, "Economy Tick",
                "Seconds of game time between full economy passes (population needs, wages, taxes). Lower means the economy reacts faster and costs slightly more CPU; higher is cheaper and coarser. Two seconds is a good balance and stays smooth even at fast-forward.", 0.25f, " s");
            // Defaults to 3 s. With PriceSmoothingHalfLife at 8 s, a tick here is shorter than the
            // smoothing it feeds, which the description relies on when it calls a slower tick
            // nearly free.
            PriceTickSeconds = Cfg.Float(S02, "PriceTickSeconds", 3f, 0.5f, 60f, "Price Tick",
                "Seconds between price recalculations. Prices are smoothed anyway, so a slower tick here costs you almost nothing visually and saves work.", 0.5f, " s");
            // Defaults to 5 s, with a lower bound of 1, so the scan pass never runs more often
            // than once a second.
            PopulationTickSeconds = Cfg.Float(S02, "PopulationTickSeconds", 5f, 1f, 60f, "Population Scan",
                "Seconds between full population and services scans. This is the most expensive pass because it walks every building, so it is deliberately the slowest. Raise it on very large towns if you see stutter.", 0.5f, " s");
            // The description states that spoilage is time-based, so this value changes how often
            // losses are applied, not their total.
            StorageTickSeconds = Cfg.Float(S02, "StorageTickSeconds", 10f, 1f, 120f, "Storage Tick",
                "Seconds between spoilage and overflow checks. Spoilage is calculated from elapsed time rather than per tick, so changing this does not change how much rots — only how lumpy the losses look.", 0.5f, " s");
            // Only a polling interval. A caravan can arrive up to one TradeTickSeconds after
            // CaravanIntervalSeconds has elapsed.
            TradeTickSeconds = Cfg.Float(S02, "TradeTickSeconds", 5f, 1f, 60f, "Trade Tick",
                "Seconds between checks for whether a caravan is due. The caravan interval in section 10 is what actually controls arrival rate; this is just the polling granularity.", 0.5f, " s");
            // Together with EventChancePerCheck and EventCooldownSeconds, this sets how often
            // events fire; all three are read against game time.
            EventTickSeconds = Cfg.Float(S02, "EventTickSeconds", 20f, 2f, 300f, "Event Check",
                "Seconds between rolls for a random economic event. Combined with the event chance in section 11, this sets how eventful your game feels.", 1f, " s");
            // Cfg.Int gets an empty unit suffix here because the value is a count, not a measured
            // quantity.
            ScanBuildingsPerFrame = Cfg.Int(S02, "ScanBuildingsPerFrame", 40, 4, 500, "Scan Budget",
                "How many buildings the population scan processes before yielding to the next frame. The scan is spread across frames so a 300-building town never causes a hitch. Lower is smoother but takes more frames to complete a pass; higher finishes sooner but does more work in one frame.", string.Empty);
            // The range passed is 20 to 1200 with a step of 5. A 60 s day would make every per-day
            // rate in the file act twice as fast as the 120 s default.
            DayLengthSeconds = Cfg.Float(S02, "DayLengthSeconds", 120f, 20f, 1200f, "Day Length",
                "How many seconds of game time count as one 'day' for everything quoted per-day: food eaten, wages paid, interest charged, spoilage. Shorter days make the whole economy move faster without changing any of the balance ratios. This is the single best dial for speeding up or slowing down the entire simulation.", 5f, " s");

            // -- 03 - Prices --
            Model = Cfg.Enum<PriceModel>(S03, "PriceModel", PriceModel.StockAndFlow, "Price Model",
                "How prices are worked out. 'Fixed' never moves them off the base price. 'StockRatio' moves price purely on how full your stores are versus the reserve target. 'StockAndFlow' also accounts for whether a good is currently being produced faster than it is consumed, which makes prices lead the shortage instead of lagging it. StockAndFlow is the most alive and is the default.");
            // Float entries in this section use suffixes "x" and "x base", shown next to the value
            // as units.
            GlobalPriceScale = Cfg.Float(S03, "GlobalPriceScale", 1f, 0.1f, 10f, "Global Price Scale",
                "Multiplies every base price at once. Above 1 makes everything worth more gold, so selling is lucrative and buying hurts. Below 1 makes goods cheap and gold king. Use this to shift the whole economy without touching twelve individual prices.", 0.05f, "x");
            // The range passed is 0.05 to 1, which keeps the floor at or below the base price.
            PriceFloorMultiplier = Cfg.Float(S03, "PriceFloorMultiplier", 0.35f, 0.05f, 1f, "Price Floor",
                "The lowest a price can fall, as a fraction of its base price. At 0.35 a glut can knock a good down to about a third of normal but no further. Raise it to protect yourself from crashing your own market by overproducing.", 0.05f, "x base");
            // The range passed starts at 1, so the ceiling is never below the base price.
            PriceCeilingMultiplier = Cfg.Float(S03, "PriceCeilingMultiplier", 3f, 1f, 20f, "Price Ceiling",
                "The highest a price can climb, as a multiple of base. At 3 a desperate shortage can triple the price. Raise it if you want shortages to be genuinely punishing to buy your way out of.", 0.25f, "x base");
            // The range passed is 0 to 120; 0 sits inside it and per the description disables
            // smoothing.
            PriceSmoothingHalfLife = Cfg.Float(S03, "PriceSmoothingHalfLife", 8f, 0f, 120f, "Price Smoothing",
                "How many seconds it takes a price to move halfway to its new target. Zero means prices snap instantly, which looks jumpy and lets a single delivery swing the market. Higher values make prices drift like a real market. Eight seconds reads as responsive but stable.", 0.5f, " s");
            // Walks Rt.Commodities, not every ResourceType, so only listed goods get a price
            // entry. The same loop shape repeats in sections 04, 05, 09 and 10, each filling its
            // own array at the same (int)t slot.
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                // The enum value itself indexes the arrays and names the key; its display name
                // comes separately from Rt.Name.
                ResourceType t = Rt.Commodities[i];
                // DefaultsFor is looked up again in each section's loop rather than cached, so all
                // four per-good arrays read from one table.
                CommodityDefaults d = DefaultsFor(t);
                // name feeds only the display name and description text; the key uses the enum
                // member name through concatenation.
                string name = Rt.Name(t);
                // The key is "BasePrice_" plus the enum member's name, for example
                // "BasePrice_wood" with default 2. Renaming a ResourceType member changes the key
                // and drops any value saved under the old one.
                BasePrice[(int)t] = Cfg.Float(S03, "BasePrice_" + t, d.Price, 0.1f, 500f, name + " Base Price",
                    "Gold that one unit of " + name.ToLower() + " is worth when your stores sit exactly at the reserve target. Every live price starts from this number. " + d.Flavour,
                    0.1f, " g");
            }

            // -- 04 - Supply and Demand --
            GlobalElasticity = Cfg.Float(S04, "GlobalElasticity", 1f, 0.05f, 3f, "Demand Elasticity",
                "How hard prices react to being short or over-stocked. At 1 a half-empty store roughly doubles the swing you would expect. Push it toward 3 for a violent, speculative market where shortages are terrifying; drop it toward 0.05 for a sleepy market that barely notices.", 0.05f, "x");
            // Scarcity and abundance share the range 0 to 3, so either side can be switched off on
            // its own by setting it to 0.
            ScarcityStrength = Cfg.Float(S04, "ScarcityStrength", 1f, 0f, 3f, "Scarcity Strength",
                "How much running low pushes a price UP. Zero means shortages do not raise prices at all. High values make it very expensive to buy your way out of a crisis, which rewards planning ahead.", 0.05f, "x");
            // Default 0.5, half of ScarcityStrength's default 1.
            AbundanceStrength = Cfg.Float(S04, "AbundanceStrength", 0.5f, 0f, 3f, "Abundance Strength",
                "How much a glut pushes a price DOWN. Kept lower than scarcity by default so that overproducing is mildly wasteful rather than ruinous. Raise it if you want hoarding to be actively punished.", 0.05f, "x");
            // The range passed is 0 to 2; 0 makes StockAndFlow behave, per the description, like
            // pricing on stock alone.
            FlowInfluence = Cfg.Float(S04, "FlowInfluence", 0.4f, 0f, 2f, "Flow Influence",
                "Only used by the StockAndFlow price model. Controls how much the CURRENT rate of production versus consumption shifts a price, on top of how full the store is. High values mean prices start climbing the moment a shortage begins developing, before the store is actually empty.", 0.05f, "x");
            // The range passed is 2 to 300 seconds with a step of 1.
            FlowHalfLife = Cfg.Float(S04, "FlowHalfLife", 30f, 2f, 300f, "Flow Averaging",
                "Seconds over which production and consumption rates are averaged. Short values make flow twitchy and reactive to a single delivery; long values give a calm, trustworthy trend. Thirty seconds smooths out individual villagers without hiding a real trend.", 1f, " s");
            // The range passed is 0.01 to 1, so a shortage line is always at or below the reserve
            // target.
            ShortageThreshold = Cfg.Float(S04, "ShortageThreshold", 0.25f, 0.01f, 1f, "Shortage Line",
                "Stores below this fraction of the reserve target count as a shortage: it triggers shortage events, tells caravans to prioritise buying it in, and shows red in the overlay. At 0.25 you are 'short' once you dip below a quarter of target.", 0.01f, "x target");
            // The range passed starts at 1, so the surplus line is never below the reserve target.
            // Together with ShortageThreshold this leaves a band around the target that is neither
            // short nor in surplus.
            SurplusThreshold = Cfg.Float(S04, "SurplusThreshold", 2f, 1f, 10f, "Surplus Line",
                "Stores above this multiple of the reserve target count as a surplus: caravans will happily sell it off and surplus events can fire. At 2 you are in surplus once you hold double your target.", 0.1f, "x target");
            // Same commodity loop as in section 03. Its keys take the form "TargetStock_food", and
            // each slot's default comes from the Target column of DefaultsFor.
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                CommodityDefaults d = DefaultsFor(t);
                string name = Rt.Name(t);
                // The lower value passed is 1, so a reserve target of zero cannot be entered.
                // Food's entry would be keyed "TargetStock_food" with a default of 200.
                TargetStock[(int)t] = Cfg.Int(S04, "TargetStock_" + t, d.Target, 1, 100000, name + " Reserve Target",
                    "How much " + name.ToLower() + " your town considers a healthy reserve. This one number anchors everything: price sits at base when you are exactly here, caravans buy below it and sell above it, and the overlay colours against it. Raise it to make the town more cautious about that good, lower it to free the surplus up for trade.",
                    string.Empty);
            }

            // -- 05 - Production --
            GlobalYieldMultiplier = Cfg.Float(S05, "GlobalYieldMultiplier", 1f, 0.1f, 10f, "Global Yield",
                "Multiplies how much every villager delivery is worth. At 2 a woodcutter who brought back 5 wood now brings 10. This is the fastest way to make the whole town richer or poorer without touching anything else. Fractions of a unit are carried over between deliveries, so even 1.15 works properly instead of rounding away.", 0.05f, "x");
            // Range 0.1 to 10. Unlike the per-good yield entries, the global value cannot be set
            // to 0.
            GlobalSpeedMultiplier = Cfg.Float(S05, "GlobalSpeedMultiplier", 1f, 0.1f, 10f, "Global Speed",
                "Multiplies how fast production jobs progress. Stock rates are things like 10 progress per second for baking and 0.8 for an apple orchard; this scales all of them together. At 2 everything finishes in half the time. Note this speeds the WORK, not the walking, so very high values mostly reveal how long your villagers spend in transit.", 0.05f, "x");
            // Both efficiency toggles default to true and are separate entries, so yield and speed
            // can be decoupled.
            EfficiencyAffectsYield = Cfg.Bool(S05, "EfficiencyAffectsYield", true, "Mood Affects Yield",
                "When ON, how much each delivery is worth scales with worker efficiency, which comes from satisfaction, wages and food. A miserable, unpaid, starving town produces visibly less. OFF means mood is purely cosmetic for output.");
            EfficiencyAffectsSpeed = Cfg.Bool(S05, "EfficiencyAffectsSpeed", true, "Mood Affects Speed",
                "When ON, worker efficiency also scales how fast jobs progress. Combined with the yield setting above, a badly-run town is slow AND stingy, which compounds fast. Turn one of the two off if that feels too harsh.");
            // The range passed is 0.05 to 1, so the worst efficiency never exceeds baseline.
            MinEfficiency = Cfg.Float(S05, "MinEfficiency", 0.4f, 0.05f, 1f, "Worst Efficiency",
                "The floor on worker efficiency no matter how wretched things get. At 0.4 a completely miserable town still works at 40% speed, so a bad patch is survivable rather than a death spiral. Lower it if you want mismanagement to be genuinely fatal.", 0.05f, "x");
            // The range passed starts at 1, so the best efficiency is never below baseline.
            MaxEfficiency = Cfg.Float(S05, "MaxEfficiency", 1.35f, 1f, 3f, "Best Efficiency",
                "The ceiling on worker efficiency when your town is thriving. At 1.35 a happy, well-fed, well-paid town works 35% harder than baseline, which is a real and noticeable reward for good management.", 0.05f, "x");
            DiminishingReturns = Cfg.Bool(S05, "DiminishingReturns", true, "Diminishing Returns",
                "When ON, producing a good you are already drowning in yields progressively less. This stops one runaway industry from trivialising the game and nudges you to diversify. OFF means the thousandth wood is worth exactly as much as the first.");
            // Range 1 to 20, measured in multiples of reserve target.
            DiminishingStart = Cfg.Float(S05, "DiminishingStart", 2f, 1f, 20f, "Returns Start",
                "How many times over the reserve target you must be before yields begin to taper. At 2 nothing changes until you hold double your target of a good. Raise it to make the taper kick in only at truly absurd stockpiles.", 0.1f, "x target");
            // Range 0.05 to 1; at 1, diminishing returns would have no effect even once they
            // begin.
            DiminishingFloor = Cfg.Float(S05, "DiminishingFloor", 0.25f, 0.05f, 1f, "Returns Floor",
                "The least a delivery can be worth once diminishing returns are in full effect. At 0.25 a hopelessly over-stocked good still returns a quarter of normal, so the industry never becomes completely pointless.", 0.05f, "x");
            UpgradedBuildingBonusEnabled = Cfg.Bool(S05, "UpgradedBuildingBonusEnabled", true, "Upgrade Bonus",
                "Reignfall already gives upgraded production buildings a bigger delivery table of their own. When this is ON the mod adds a further bonus on top, making upgrading feel properly worth the resources.");
            // Range 0 to 3. It only applies while UpgradedBuildingBonusEnabled is true, by that
            // entry's description.
            UpgradedBuildingBonus = Cfg.Float(S05, "UpgradedBuildingBonus", 0.25f, 0f, 3f, "Upgrade Bonus Size",
                "Extra yield an upgraded production building gets, on top of its stock upgraded table. At 0.25 an upgraded building delivers 25% more than it otherwise would. This stacks multiplicatively with the global yield setting.", 0.05f, "x extra");
            // This loop skips DefaultsFor: every good starts at 1 and the key takes the form
            // "Yield_wood". The range passed starts at 0, which the description uses to stop a
            // good's production.
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                string name = Rt.Name(t);
                // Per the description, the per-good value multiplies on top of
                // GlobalYieldMultiplier. A global 2 and a per-good 1.5 would give 3 times stock
                // output for that good.
                YieldMultiplier[(int)t] = Cfg.Float(S05, "Yield_" + t, 1f, 0f, 20f, name + " Yield",
                    "Multiplies deliveries of " + name.ToLower() + " specifically, on top of the global yield setting. Set it to 0 to switch that good's production off entirely and force yourself to trade for it. This is the dial for fixing one industry that feels too strong or too weak without disturbing the rest.",
                    0.05f, "x");
            }

            // -- 06 - Population and Needs --
            FoodPerPopPerDay = Cfg.Float(S06, "FoodPerPopPerDay", 0.5f, 0f, 10f, "Food per Head",
                "Units of food one head of population eats per day. Your population is the sum of all your housing, so this multiplied by your population is your daily food bill. Raise it to make feeding the town the central challenge; set it to 0 and nobody ever eats.", 0.05f, " /day");
            // Ale and firewood demand use the same per-day unit as food, so DayLengthSeconds
            // scales all three alike.
            AlePerPopPerDay = Cfg.Float(S06, "AlePerPopPerDay", 0.12f, 0f, 5f, "Ale per Head",
                "Units of ale one head of population drinks per day. Ale is a luxury: running out does not starve anyone, it just makes them unhappy. Keep it low or your brewery chain can never keep up.", 0.01f, " /day");
            WoodPerPopPerDay = Cfg.Float(S06, "WoodPerPopPerDay", 0.08f, 0f, 5f, "Firewood per Head",
                "Units of wood burnt for heat and cooking per head per day. A small, constant drain that makes woodcutters permanently useful instead of only mattering while you are building. Set to 0 to remove it.", 0.01f, " /day");
            // Defaults to true. With it off, per the description, a food shortfall only costs the
            // satisfaction bonus.
            StarvationEnabled = Cfg.Bool(S06, "StarvationEnabled", true, "Starvation",
                "When ON, a town that cannot meet its food demand takes a hard satisfaction hit that compounds the longer it lasts, driving efficiency and tax income down. OFF means empty granaries are merely a missed satisfaction bonus.");
            // Each weight is bound with a range of 0 to 1 and an empty unit suffix, since they are
            // relative shares.
            SatisfactionFoodWeight = Cfg.Float(S06, "SatisfactionFoodWeight", 0.40f, 0f, 1f, "Food Matters",
                "How much of overall satisfaction comes from being fed. The five satisfaction weights are normalised against each other, so what matters is their relative size. Food is the heaviest by default because hunger should dominate.", 0.05f, string.Empty);
            SatisfactionAleWeight = Cfg.Float(S06, "SatisfactionAleWeight", 0.15f, 0f, 1f, "Ale Matters",
                "How much of overall satisfaction comes from ale being available. Raise it to make the brewery chain a genuine priority rather than a nice-to-have.", 0.05f, string.Empty);
            SatisfactionServiceWeight = Cfg.Float(S06, "SatisfactionServiceWeight", 0.20f, 0f, 1f, "Services Matter",
                "How much satisfaction comes from housing having access to wells, markets, chapels and taverns. Reignfall already pays gold for these; this makes them affect mood as well.", 0.05f, string.Empty);
            SatisfactionWageWeight = Cfg.Float(S06, "SatisfactionWageWeight", 0.15f, 0f, 1f, "Wages Matter",
                "How much satisfaction comes from wages actually being paid. If your treasury cannot cover payroll, this is the channel through which it hurts.", 0.05f, string.Empty);
            SatisfactionTaxWeight = Cfg.Float(S06, "SatisfactionTaxWeight", 0.10f, 0f, 1f, "Taxes Matter",
                "How much satisfaction is lost to a heavy tax rate. This is what creates the central tension in section 08: tax hard for gold now, or tax gently for a productive town later.", 0.05f, string.Empty);
            // Range 0 to 300 seconds; 0 lets mood jump straight to its target.
            SatisfactionHalfLife = Cfg.Float(S06, "SatisfactionHalfLife", 25f, 0f, 300f, "Mood Inertia",
                "Seconds for satisfaction to move halfway toward its new target. Mood should not snap: this stops a single bad tick from tanking your town and stops one delivery from fixing everything. Higher means a more forgiving, slower-moving mood.", 1f, " s");
            // Enum entry keyed "UnrestSeverity". Its description lists Cosmetic, Mild, Standard
            // and Harsh.
            Unrest = Cfg.Enum<UnrestSeverity>(S06, "UnrestSeverity", UnrestSeverity.Standard, "Unrest Severity",
                "How badly a miserable town punishes you. 'Cosmetic' reports unhappiness but changes nothing. 'Mild' applies a light efficiency and tax penalty. 'Standard' is the intended balance. 'Harsh' makes an unhappy town spiral, with heavy penalties to production, tax and housing growth.");
            // Compared against satisfaction on the same 0 to 1 scale as AutoUpgradeSatisfaction.
            // At the defaults, a town between 0.35 and 0.70 sees neither unrest nor growth.
            UnrestThreshold = Cfg.Float(S06, "UnrestThreshold", 0.35f, 0f, 1f, "Unrest Line",
                "Satisfaction below this counts as unrest and starts applying penalties. At 0.35 your town has to be genuinely badly run before it turns on you. Raise it to keep your people on a shorter leash.", 0.05f, string.Empty);
            AutoUpgradeHousing = Cfg.Bool(S06, "AutoUpgradeHousing", true, "Housing Grows",
                "When ON, contented housing upgrades itself over time if you can afford the upgrade cost, growing population and tax base without you clicking every house. It uses the game's own upgrade path and pays the game's own cost, so nothing is free. OFF means you upgrade by hand as in vanilla.");
            // Range 0 to 1. At 0, satisfaction would never block housing growth.
            AutoUpgradeSatisfaction = Cfg.Float(S06, "AutoUpgradeSatisfaction", 0.70f, 0f, 1f, "Growth Requires",
                "Satisfaction your town must hold before housing will upgrade itself. At 0.7 only a well-run town grows, which makes population growth a reward rather than an inevitability.", 0.05f, string.Empty);
            // Range 10 to 3600 seconds, so at least ten seconds pass between automatic upgrades.
            AutoUpgradeIntervalSeconds = Cfg.Float(S06, "AutoUpgradeIntervalSeconds", 90f, 10f, 3600f, "Growth Interval",
                "Minimum seconds between automatic housing upgrades. One house at a time, on this timer, so a rich town grows steadily instead of the whole district levelling up at once.", 5f, " s");

            // -- 07 - Wages and Labour --
            WagePerWorkerPerDay = Cfg.Float(S07, "WagePerWorkerPerDay", 1.2f, 0f, 50f, "Worker Wage",
                "Gold paid per day to each villager working a production job: woodcutters, miners, bakers, brewers and the rest. This is the cost of having an industry at all, and it scales automatically as you build more. Set to 0 for free labour.", 0.05f, " g/day");
            // Range 0 to 50 for both wages; 0 removes that part of the payroll.
            WagePerResidentPerDay = Cfg.Float(S07, "WagePerResidentPerDay", 0.2f, 0f, 50f, "Resident Wage",
                "Gold paid per day for each non-working resident. Much smaller than a worker's wage since they are not on your payroll so much as on your books. Set to 0 if you only want productive villagers to cost you.", 0.05f, " g/day");
            // Range 0.1 to 5. It is a multiple of the worker wage, not an absolute gold amount.
            WageFairLevel = Cfg.Float(S07, "WageFairLevel", 1.0f, 0.1f, 5f, "Fair Wage Level",
                "What your workers consider a fair wage, as a multiple of the worker wage above. Paying at or above this keeps them content; the mod compares what you actually managed to pay against this. Raise it to make your people greedier and harder to satisfy.", 0.05f, "x");
            // Defaults to false, so by default unpaid wages reduce efficiency by
            // UnpaidEfficiencyPenalty rather than dropping it to MinEfficiency.
            UnpaidWagesStopWork = Cfg.Bool(S07, "UnpaidWagesStopWork", false, "Unpaid Means Idle",
                "When ON, a payroll you genuinely could not cover drops efficiency straight to the floor from section 05 until you pay up — a hard stop rather than a slide. Off by default because going broke already hurts through satisfaction; turn it on if you want bankruptcy to be an emergency.");
            // A fraction of efficiency. At 0.35 a fully unpaid workforce keeps 65% of its output,
            // per the description.
            UnpaidEfficiencyPenalty = Cfg.Float(S07, "UnpaidEfficiencyPenalty", 0.35f, 0f, 1f, "Unpaid Penalty",
                "How much efficiency is lost when wages go unpaid, as a fraction. At 0.35 a fully unpaid workforce loses just over a third of its output. Only used when 'Unpaid Means Idle' is OFF.", 0.05f, string.Empty);

            // -- 08 - Taxation and Treasury --
            TaxRate = Cfg.Float(S08, "TaxRate", 1f, 0f, 3f, "Tax Rate",
                "Multiplies the tax your housing generates. Reignfall's stock housing income is small (a base of 1 gold per level, plus 1 for a well, 2 a market, 3 a chapel and 4 a tavern in range). Above 1 you squeeze more gold out but your people resent it through the tax satisfaction weight. Below 1 you are buying goodwill with revenue.", 0.05f, "x");
            // Range 0.05 to 20. Per its description, the game credits income times 0.05 per
            // second, so a multiplier of 2 would credit 0.1 per second.
            GoldAccrualMultiplier = Cfg.Float(S08, "GoldAccrualMultiplier", 1f, 0.05f, 20f, "Gold Flow Speed",
                "Multiplies how quickly net income turns into actual coins in the treasury. Stock Reignfall credits income times 0.05 every second, which is slow. At 2 gold arrives twice as fast without changing whether your books balance. Handy if you like the balance but not the waiting.", 0.05f, "x");
            // Cfg.Int gets the default -500 and the range -100000 to 0, so the debt limit can
            // never be positive.
            GoldFloor = Cfg.Int(S08, "GoldFloor", -500, -100000, 0, "Debt Limit",
                "How far into the red the treasury may go. Stock Reignfall stops at -500. Making this more negative lets you borrow deeply against future income, which is powerful and dangerous if debt interest is on.", " g");
            // The default equals the upper value passed, so the cap can only be lowered from
            // stock, down to 1000.
            GoldCeiling = Cfg.Int(S08, "GoldCeiling", 999999, 1000, 999999, "Gold Cap",
                "The maximum gold the treasury can hold. 999999 is the stock cap. Lowering it forces you to spend rather than bank, which keeps late game decisions interesting.", " g");
            BuildingUpkeepMultiplier = Cfg.Float(S08, "BuildingUpkeepMultiplier", 1f, 0f, 10f, "Building Upkeep",
                "Multiplies the gold upkeep of every building you own. Above 1 makes sprawling towns expensive to maintain and rewards compact, deliberate layouts. At 0 buildings are free to keep.", 0.05f, "x");
            MilitaryUpkeepMultiplier = Cfg.Float(S08, "MilitaryUpkeepMultiplier", 1f, 0f, 10f, "Army Upkeep",
                "Multiplies the gold upkeep of every squad, both in the field and sitting in your keep garrison. This is the main lever on how large a standing army you can afford between waves.", 0.05f, "x");
            DebtInterestEnabled = Cfg.Bool(S08, "DebtInterestEnabled", true, "Debt Interest",
                "When ON, a negative treasury accrues interest daily, so going into the red compounds instead of sitting still. This makes the debt limit a real cliff edge rather than a free loan.");
            // Range 0 to 100 percent per day, with a step of 0.5.
            DebtInterestPerDay = Cfg.Float(S08, "DebtInterestPerDay", 5f, 0f, 100f, "Interest Rate",
                "Percent of your outstanding debt charged per day. At 5% a 400 gold hole costs you 20 gold a day just to stand still. Raise it to make borrowing genuinely frightening.", 0.5f, " %/day");
            ProsperityBonusEnabled = Cfg.Bool(S08, "ProsperityBonusEnabled", true, "Prosperity Bonus",
                "When ON, a town with full stores and happy people generates extra tax on top of the normal rate, because a thriving town simply produces more wealth. This is the carrot that makes good management pay off directly.");
            // Range 0 to 3, as a fraction of extra tax.
            ProsperityBonusMax = Cfg.Float(S08, "ProsperityBonusMax", 0.5f, 0f, 3f, "Prosperity Ceiling",
                "The largest extra tax a perfectly-run town can earn, as a fraction. At 0.5 a flawless town collects 50% more tax than a merely adequate one.", 0.05f, "x extra");

            // -- 09 - Storage and Spoilage --
            CapacityEnabled = Cfg.Bool(S09, "CapacityEnabled", true, "Storage Limits",
                "When ON, each good has a maximum you can hold, set by your keep and storehouses. Anything over the limit is lost. This makes storehouses meaningful buildings instead of optional ones, and stops infinite hoarding. OFF gives you vanilla's effectively unlimited storage.");
            // Capacity entries are ints. Only BaseCapacity has a lower value above zero (10), so
            // storehouse and keep capacity can each be set to 0.
            BaseCapacity = Cfg.Int(S09, "BaseCapacity", 250, 10, 100000, "Base Capacity",
                "How much of each good you can hold before building anything. This is your starting buffer and applies per good, not in total.", " units");
            // Per storehouse, per good. Three storehouses at the default add 600 to every good's
            // limit.
            CapacityPerStorehouse = Cfg.Int(S09, "CapacityPerStorehouse", 200, 0, 100000, "Per Storehouse",
                "Extra capacity for each good that every storehouse adds. Higher values make a single storehouse a big deal; lower values push you to build a proper warehouse district.", " units");
            // Added once, on top of BaseCapacity.
            CapacityPerKeep = Cfg.Int(S09, "CapacityPerKeep", 300, 0, 100000, "Keep Capacity",
                "Extra capacity your keep contributes. Your keep is guaranteed to exist, so this is effectively a second base figure.", " units");
            // Range 0 to 100 percent; 0 would keep overflow indefinitely.
            OverflowLossPercent = Cfg.Float(S09, "OverflowLossPercent", 100f, 0f, 100f, "Overflow Loss",
                "What percentage of goods above the cap is destroyed each storage tick. At 100 the excess vanishes immediately and hard. Lower it for a grace period where overflow drains away gradually and you get a chance to react.", 1f, " %");
            SpoilageEnabled = Cfg.Bool(S09, "SpoilageEnabled", true, "Spoilage",
                "When ON, perishable goods rot away over time at the per-good rates below. This is what stops food from being a problem you solve once, and keeps your farms permanently relevant.");
            // Range 0 to 10, applied to every per-good rate.
            GlobalSpoilageMultiplier = Cfg.Float(S09, "GlobalSpoilageMultiplier", 1f, 0f, 10f, "Spoilage Scale",
                "Multiplies every spoilage rate at once. At 2 everything rots twice as fast and living hand to mouth becomes the norm. At 0 nothing rots regardless of the individual rates.", 0.05f, "x");
            // Third commodity loop. Each key takes the form "Spoil_food", and the description ends
            // with a note chosen by that good's default spoilage.
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                CommodityDefaults d = DefaultsFor(t);
                string name = Rt.Name(t);
                // Goods whose default spoilage is at or below 0 get an explanatory note, and the
                // rest get the short perishable note. Wood (0) gets "Defaults to 0 because wood
                // does not rot...", while food (4) gets "Perishable by default."
                string note = d.SpoilPerDay <= 0f ? ("Defaults to 0 because " + name.ToLower() + " does not rot; raise it only if you want an unusually punishing game.") : "Perishable by default.";
                // Range 0 to 100 percent per day. Food's entry is keyed "Spoil_food" with a
                // default of 4.
                SpoilPercentPerDay[(int)t] = Cfg.Float(S09, "Spoil_" + t, d.SpoilPerDay, 0f, 100f, name + " Spoilage",
                    "Percent of your stored " + name.ToLower() + " lost per day to rot, rust, rats and waste. Losses are worked out from elapsed time, so this rate means the same thing whatever your storage tick is set to. " + note,
                    0.1f, " %/day");
            }

            // -- 10 - Trade and Caravans --
            CaravanIntervalSeconds = Cfg.Float(S10, "CaravanIntervalSeconds", 75f, 5f, 1800f, "Caravan Interval",
                "Seconds of game time between merchant caravans. Each caravan makes one buying and selling pass against your reserve targets. Shorter intervals mean a liquid market where you can always trade your way out of trouble; longer intervals make each caravan a real event you have to plan around.", 5f, " s");
            // Int entry with a range of 1 to 100000, so a caravan can always move at least one
            // unit.
            CaravanCapacity = Cfg.Int(S10, "CaravanCapacity", 60, 1, 100000, "Caravan Capacity",
                "Total units a single caravan can move, counted across everything it buys and sells. This caps how much you can correct in one visit, so a deep shortage takes several caravans to fix rather than one.", " units");
            // Range 0 to 90 percent.
            MerchantMargin = Cfg.Float(S10, "MerchantMargin", 20f, 0f, 90f, "Merchant Margin",
                "The merchant's cut, as a percentage. You sell at market price minus this and buy at market price plus this, so the round trip always loses you value. That spread is what makes trade a tool rather than an infinite money machine. At 0 you trade at perfect market rates.", 1f, " %");
            // Range 0 to 90 percent, the same as MerchantMargin.
            TariffPercent = Cfg.Float(S10, "TariffPercent", 0f, 0f, 90f, "Your Tariff",
                "A tax YOU collect on the value of every caravan transaction, paid straight into the treasury. It is a second income stream that rewards being a busy trade hub, but it comes out of the same pot so very high tariffs make trading barely worth doing.", 1f, " %");
            TradeBlockedDuringSiege = Cfg.Bool(S10, "TradeBlockedDuringSiege", true, "No Trade Under Siege",
                "When ON, caravans will not come while an attack is in progress, because the roads are not safe. This makes stockpiling before a wave a real strategic decision. OFF lets you trade freely mid-battle.");
            // Range 0 to 100000 units, as an absolute count of units.
            TradeReserveFloor = Cfg.Int(S10, "TradeReserveFloor", 10, 0, 100000, "Never Sell Below",
                "A hard floor the caravan will never sell you below, regardless of reserve targets or surplus. This is your safety catch against an over-eager merchant emptying your granary the day before a wave.", " units");
            // Described as gating the Trade tab's buttons in the configuration window; caravans
            // are controlled by EnableTrade instead.
            AllowManualTrade = Cfg.Bool(S10, "AllowManualTrade", true, "Manual Trading",
                "Enables the Trade tab's buy and sell buttons in the configuration window, letting you deal at live market prices whenever you like instead of waiting for a caravan. Turn it OFF for a stricter game where trade only happens when a merchant shows up.");
            // Fourth commodity loop; each key takes the form "Policy_iron", and each default comes
            // from the Pol column of DefaultsFor.
            for (int i = 0; i < Rt.Commodities.Length; i++)
            {
                ResourceType t = Rt.Commodities[i];
                CommodityDefaults d = DefaultsFor(t);
                string name = Rt.Name(t);
                // Enum entry with no trailing arguments. The description lists the four
                // TradePolicy choices and then appends the same Flavour text as the base price
                // entry.
                Policy[(int)t] = Cfg.Enum<TradePolicy>(S10, "Policy_" + t, d.Pol, name + " Trade Policy",
                    "What caravans are allowed to do with your " + name.ToLower() + ". 'Ignore' means never touch it. 'SellSurplus' means sell anything above the reserve target but never buy. 'BuyDeficit' means top you up when short but never sell. 'BuyAndSell' means do both. " + d.Flavour);
            }

            // -- 11 - Economic Events --
            EventChancePerCheck = Cfg.Float(S11, "EventChancePerCheck", 12f, 0f, 100f, "Event Chance",
                "Percent chance that an economic event fires on each event check. With the default 20-second check that works out to roughly one event every three minutes of game time. Raise it for a chaotic, high-drama economy.", 1f, " %");
            // Range 0 to 3600 seconds; 0 leaves only EventChancePerCheck and EventTickSeconds
            // limiting events.
            EventCooldownSeconds = Cfg.Float(S11, "EventCooldownSeconds", 120f, 0f, 3600f, "Event Cooldown",
                "Minimum seconds between events, no matter how the dice fall. This stops three famines landing back to back and turning a bad run unrecoverable.", 5f, " s");
            // Range 0.1 to 5, so events can be weakened but never switched off through this value;
            // the per-event toggles do that.
            EventMagnitude = Cfg.Float(S11, "EventMagnitude", 1f, 0.1f, 5f, "Event Magnitude",
                "Scales how strong every event is. At 2 a famine takes twice as much food and a bumper harvest gives twice as much grain. Good for making events the centrepiece of the economy, or for softening them into background texture.", 0.05f, "x");
            EventFamine = Cfg.Bool(S11, "EventFamine", true, "Famine",
                "A blight destroys a slice of your stored food and grain and drives their prices up. The single most dangerous event if you have been living hand to mouth.");
            EventBumperHarvest = Cfg.Bool(S11, "EventBumperHarvest", true, "Bumper Harvest",
                "An exceptional season dumps a windfall of grain and food into your stores and softens their prices. Your reward for having the storage capacity to actually hold it.");
            EventMerchantConvoy = Cfg.Bool(S11, "EventMerchantConvoy", true, "Merchant Convoy",
                "An unscheduled caravan arrives at once with double the usual capacity. Free liquidity exactly when you might not be expecting it.");
            EventPriceShock = Cfg.Bool(S11, "EventPriceShock", true, "Price Shock",
                "Distant events swing one random good's price hard in either direction for a while. Rewards you for watching the market rather than setting and forgetting your trade policies.");
            EventFestival = Cfg.Bool(S11, "EventFestival", true, "Festival",
                "The town throws a feast: it drinks a chunk of your ale and food, and gets a solid satisfaction boost in return. Well worth it if your brewery chain is healthy.");
            EventMineCollapse = Cfg.Bool(S11, "EventMineCollapse", true, "Mine Collapse",
                "A shaft gives way. You lose stored iron and stone and their prices spike. Painful right before you were going to equip an army.");
            EventRefugees = Cfg.Bool(S11, "EventRefugees", true, "Refugees",
                "Displaced people arrive. They eat your food immediately but bring a lump of gold and lift satisfaction, since taking them in is popular.");
            EventBanditToll = Cfg.Bool(S11, "EventBanditToll", true, "Bandit Toll",
                "Brigands on the trade road take a bite of gold out of the treasury. A reminder that wealth sitting in a vault is not risk-free.");
            EventRoyalCommission = Cfg.Bool(S11, "EventRoyalCommission", true, "Royal Commission",
                "The crown orders weapons and armour and pays well above market for them. A real choice: arm yourself, or cash in and buy the gear back later at retail.");
            // Defaults to true; with it off, events still reach the BepInEx log according to the
            // description.
            EventLogToMessageLog = Cfg.Bool(S11, "EventLogToMessageLog", true, "Events On Screen",
                "Pushes each economic event into Reignfall's own on-screen message log so you actually notice it happening. OFF means events only appear in the mod's own event feed and the BepInEx log.");

            // -- 12 - Siege Economy --
            ProductionPausedDuringSiege = Cfg.Bool(S12, "ProductionPausedDuringSiege", true, "Stock Siege Pause",
                "Reignfall already sends every villager indoors when an attack starts, so production naturally stops. Leave this ON to respect that. Turning it OFF lets the mod's siege production multiplier below apply instead, for a town that keeps working under fire.");
            // Defaults to 0 with a range of 0 to 2. Since ProductionPausedDuringSiege defaults to
            // true, this value has no effect until that toggle is turned off.
            SiegeProductionMultiplier = Cfg.Float(S12, "SiegeProductionMultiplier", 0f, 0f, 2f, "Siege Production",
                "How much of normal output your town manages while under attack. Only used when the stock siege pause above is OFF. At 0.3 a besieged town limps along at 30%.", 0.05f, "x");
            SiegeGoldFlows = Cfg.Bool(S12, "SiegeGoldFlows", false, "Gold Flows Under Siege",
                "Stock Reignfall freezes gold income completely while an attack is running. Turn this ON to keep the treasury ticking during a siege, which makes long defensive battles far less punishing on your economy.");
            // Range 0 to 1000 gold per wave, defaulting to 0.
            WarLevyPerWave = Cfg.Float(S12, "WarLevyPerWave", 0f, 0f, 1000f, "War Levy",
                "Gold taken from the treasury each time a new wave begins, representing mobilisation costs. Zero by default. Raise it to put a hard price on every wave surviving and make endless mode a genuine economic war of attrition.", 5f, " g");
            // Defaults to 25 gold; the description says it scales with wave number.
            VictoryPlunderGold = Cfg.Float(S12, "VictoryPlunderGold", 25f, 0f, 5000f, "Wave Plunder",
                "Gold you strip off the dead after surviving a wave. Scales up with the wave number, so late waves are properly lucrative. This is the main way a defensive game pays for itself.", 5f, " g");
            // Both repair costs default to 0 with a range up to 1000 units. The description notes
            // that the game already repairs buildings for free between attacks.
            PostSiegeRepairWood = Cfg.Float(S12, "PostSiegeRepairWood", 0f, 0f, 1000f, "Repair Wood",
                "Wood consumed automatically after each wave to patch up the damage. Zero by default since Reignfall already regenerates building health for free at 1 point per second between attacks. Raise it if you want that free repair to actually cost you materials.", 1f, " units");
            PostSiegeRepairStone = Cfg.Float(S12, "PostSiegeRepairStone", 0f, 0f, 1000f, "Repair Stone",
                "Stone consumed automatically after each wave for repairs. Same reasoning as repair wood: off by default, turn it on for a grittier rebuild phase.", 1f, " units");
            // Range 0 to 1 on the satisfaction scale. The default 0.10 takes ten points of mood
            // per wave.
            SiegeSatisfactionHit = Cfg.Float(S12, "SiegeSatisfactionHit", 0.10f, 0f, 1f, "Siege Morale Hit",
                "How much satisfaction drops each time a wave begins. Being attacked is frightening, and the recovery afterwards gives the rebuild phase a purpose beyond repairing walls.", 0.01f, string.Empty);

            // -- 13 - Difficulty Scaling --
            DifficultyScalingEnabled = Cfg.Bool(S13, "DifficultyScalingEnabled", true, "Scale With Difficulty",
                "When ON, the four multipliers below adjust production yields to match the difficulty you picked at the start of the run, so the economy gets tighter as the fighting gets harder. OFF means every difficulty shares identical economics.");
            // The four difficulty multipliers share a range of 0.1 to 5. Medium defaults to 1 as
            // the baseline the others are compared against.
            EasyEconomyMultiplier = Cfg.Float(S13, "EasyEconomyMultiplier", 1.25f, 0.1f, 5f, "Easy",
                "Yield multiplier on Easy. Above 1 means a comfortable economy with room to make mistakes. Note Reignfall already doubles your starting resources on Easy through its own code; this is on top of that.", 0.05f, "x");
            MediumEconomyMultiplier = Cfg.Float(S13, "MediumEconomyMultiplier", 1f, 0.1f, 5f, "Medium (Normal)",
                "Yield multiplier on Medium, which the game presents as Normal. This is the baseline everything else is balanced around; leave it at 1 unless you are rebalancing the whole mod.", 0.05f, "x");
            HardEconomyMultiplier = Cfg.Float(S13, "HardEconomyMultiplier", 0.85f, 0.1f, 5f, "Hard",
                "Yield multiplier on Hard. Below 1 means every building you put up has to earn its place, and waste genuinely costs you.", 0.05f, "x");
            BrutalEconomyMultiplier = Cfg.Float(S13, "BrutalEconomyMultiplier", 0.7f, 0.1f, 5f, "Brutal",
                "Yield multiplier on Brutal. At 0.7 the economy is tight enough that trade and event management stop being optional extras.", 0.05f, "x");
            // Range 0 to 50 percent per wave, with a step of 0.5.
            WaveDemandGrowth = Cfg.Float(S13, "WaveDemandGrowth", 2f, 0f, 50f, "Demand Growth",
                "Percent that your population's food, ale and firewood demand grows with each wave survived, representing a town swelling with refugees and soldiers. At 2% wave fifteen eats about a third more than wave one. Set to 0 for flat demand all game.", 0.5f, " %/wave");

            // -- 14 - Interface --
            GuiKey = Cfg.Key(S14, "ToggleKey", KeyCode.F8, "Configuration Menu Key",
                "The key that opens and closes the in-game configuration window. F8 is the default specifically because TorreNex uses F7, so the two mods do not fight over a key if you run both.");
            // Interface entries use keys that differ from their field names: "PauseWhenOpen",
            // "MenuWidth", "MenuHeight" and "ShowStatusStrip".
            GuiPauseWhenOpen = Cfg.Bool(S14, "PauseWhenOpen", true, "Pause While Open",
                "Freezes the game while the configuration window is up, so you can read and tune without a wave arriving behind your back. It uses TimeManager's own developer pause flag, which is independent of the normal pause, so it never fights the game's pause button.");
            // Range 0.5 to 3, applied to the whole configuration window.
            GuiScale = Cfg.Float(S14, "GuiScale", 1f, 0.5f, 3f, "Menu Scale",
                "Scales the whole configuration window. Raise it on a high-resolution display where the text is too small to read comfortably, lower it if the window does not fit your screen.", 0.05f, "x");
            // Range 520 to 3200 pixels before scaling.
            GuiWidth = Cfg.Int(S14, "MenuWidth", 1080, 520, 3200, "Menu Width",
                "Width of the configuration window in pixels before scaling. Wider gives the explanation text more room to breathe on one line.", " px");
            // Range 360 to 2000 pixels before scaling.
            GuiHeight = Cfg.Int(S14, "MenuHeight", 700, 360, 2000, "Menu Height",
                "Height of the configuration window in pixels before scaling. Taller shows more settings at once and means less scrolling.", " px");
            GuiShowStatus = Cfg.Bool(S14, "ShowStatusStrip", true, "Status Strip",
                "Shows a live strip across the top of the configuration window with your population, satisfaction, treasury, net income and current wave. Useful while tuning so you can watch a change take effect immediately.");
            HudOverlay = Cfg.Bool(S14, "HudOverlay", false, "Economy Overlay",
                "Draws a compact always-on panel in the corner of the screen showing your goods, their live prices and whether each is flowing in or out. Off by default so it never surprises you; turn it on once you want to actually play the market.");
            // Enum entry defaulting to OverlayCorner.TopRight.
            HudCorner = Cfg.Enum<OverlayCorner>(S14, "HudCorner", OverlayCorner.TopRight, "Overlay Corner",
                "Which corner of the screen the economy overlay sits in. Pick whichever one is not already covered by Reignfall's own HUD at your resolution.");
            // Range 1 to 12, in the order of the game's resource enum according to the
            // description.
            HudRows = Cfg.Int(S14, "HudRows", 12, 1, 12, "Overlay Rows",
                "How many goods the overlay lists, in the order they appear in the game's own resource enum. Lower it to a handful if you only care about watching food and wood.", " rows");
            HudShowPrices = Cfg.Bool(S14, "HudShowPrices", true, "Overlay Prices",
                "Includes each good's live market price in the overlay. This is the number caravans and manual trades actually use, so it is the one worth watching.");
            HudShowFlows = Cfg.Bool(S14, "HudShowFlows", true, "Overlay Flows",
                "Includes each good's net flow per day in the overlay: positive means you are gaining it, negative means you are burning through it. This is the fastest way to spot a shortage before it bites.");

            // -- 15 - Diagnostics --
            DiagOverlay = Cfg.Bool(S15, "DiagnosticsOverlay", false, "Diagnostics Overlay",
                "Draws a technical readout: coroutine counts per MEC segment, tick timings, the game-clock bridge state and patch status. This is for troubleshooting and tuning performance, not for playing.");
            // Defaults to true; its description says the result is written to the BepInEx log at
            // startup.
            SelfAuditOnStart = Cfg.Bool(S15, "SelfAuditOnStart", true, "Self Audit",
                "Runs a full wiring check at startup and writes the result to the BepInEx log: every Harmony patch target resolved, every setting registered, every subsystem coroutine started. Leave this ON — it is how you find out something did not attach, instead of quietly getting vanilla behaviour.");
            // Defaults to true; turning it off starts prices from base on every load, per the
            // description.
            PersistEconomyState = Cfg.Bool(S15, "PersistEconomyState", true, "Remember Economy",
                "Saves live prices, satisfaction and event timers alongside your save game, so loading a save resumes the economy where you left it rather than resetting prices to base. OFF means every load starts the market from scratch.");

            // -- 16 - Cross-Mod Link --
            LinkEnable = Cfg.Bool(S16, "LinkEnable", true, "Listen To The Other Ungodly Mods",
                "Lets Ungodly Reignfall AI and TorreNex nudge your town's mood during battles (see the two strengths below). If they are not installed, nothing changes and this mod behaves exactly as it does on its own.");
            // Link entries are bound last but assigned to fields declared in section 06.
            // LinkEnable listens to the other mods and LinkPublish shares this mod's state; they
            // are independent toggles.
            LinkPublish = Cfg.Bool(S16, "LinkPublish", true, "Share Economy State",
                "Shares your town's satisfaction, hunger, unrest, efficiency, population and daily gold with the other Ungodly mods, so your soldiers' morale and the size of the next raid can react to how your town is doing.");
            // Keyed "AiToMood" and "WavesToMood", not by their field names. Both range 0 to 1, and
            // 0 turns that influence off.
            LinkAiToMood = Cfg.Float(S16, "AiToMood", 0.50f, 0f, 1f, "Battle Outcome -> Town Mood",
                "During a battle only: how much the state of the fight (from Ungodly Reignfall AI) moves your town's mood. Holding the field lifts spirits, being overrun frightens people. 0 = ignore. Outside battles this has no effect.", 0.05f, string.Empty);
            LinkWavesToMood = Cfg.Float(S16, "WavesToMood", 0.50f, 0f, 1f, "Boss Assault -> Town Mood",
                "During a boss wave only (from TorreNex): how much the dread of a boss assault weighs on your town's mood. 0 = ignore.", 0.05f, string.Empty);
            // Range 0 to 0.5 on the satisfaction scale. The default 0.15 limits the combined
            // cross-mod shift to 15 points either way, so at most it can move a town from 0.50 to
            // 0.65 or 0.35.
            LinkMaxEffect = Cfg.Float(S16, "LinkMaxEffect", 0.15f, 0f, 0.5f, "Largest Cross-Mod Effect",
                "Hard cap on how far the other two mods together can move where your town's mood settles (0.15 = at most 15 points of satisfaction, up or down). Keeps this mod in charge of its own economy.", 0.01f, string.Empty);
        }
    }
}
