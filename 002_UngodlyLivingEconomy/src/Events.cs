using System;
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// The dynamic economic event system.
    ///
    /// Events are represented as data - a name, a weight, a chance, a cooldown, a
    /// list of conditions and a list of effects - rather than as a web of
    /// hand-written if/else branches. Adding a new event is building an
    /// <see cref="EconomyRule"/> instance, not editing core logic.
    ///
    /// Rule selection: every realtime tick the system computes the eligible rules
    /// (cooldown elapsed AND every condition true), then attempts a single weighted
    /// random draw. If the draw succeeds one rule is executed and the global event
    /// cooldown is refreshed. This guarantees no two events fire back to back and
    /// that at most one event occurs per tick.
    /// </summary>
    public static class Events
    {
        /// <summary>
        /// Rules are scanned in list order. In the weighted walk, earlier rules are reached first.
        /// </summary>
        public static readonly List<EconomyRule> Rules = new List<EconomyRule>(16);
        /// <summary>
        /// Reused across ticks and cleared before each fill, so it only ever holds the current
        /// tick's eligible rules.
        /// </summary>
        private static readonly List<EconomyRule> _eligible = new List<EconomyRule>(16);

        // =====================================================================
        // Rule definitions.
        // =====================================================================
        public static void BuildRules()
        {
            // Clearing first keeps a second call from registering every rule twice. Each
            // PredicateCondition reads its config switch when evaluated, so toggling an event
            // takes effect without rebuilding. Effects run in the order of the Then calls. In
            // Famine and Mine Collapse the stock is cut before the price shock, and the
            // announcement comes last. Price Shock and Bandit Toll have no AtPeaceCondition and
            // can fire in wartime. Bandit Toll's 8% reaches its 400 cap once gold passes 5000 at
            // magnitude 1. Price Shock and Royal Commission announce from inside their own
            // effects. Every rule built here uses OnTick.
            Rules.Clear();

            // -----------------------------------------------------------------
            // Blight saps the stored food. 
            Rules.Add(new EconomyRule
            {
                Name = "Famine",
                Trigger = RuleTrigger.OnTick,
                Weight = 1f,
                CooldownSeconds = 180f
            }
               .When(new PredicateCondition { Test = () => C.EventFamine.Value })
               .When(new AtPeaceCondition())
               .When(new MinPopulationCondition { Minimum = 5 })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.food,  Percent = -0.30f })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.grain, Percent = -0.25f })
               .Then(new AdjustPriceEffect { Resource = ResourceType.food,  PercentChange = 0.60f, DurationSeconds = 120f })
               .Then(new AdjustPriceEffect { Resource = ResourceType.grain, PercentChange = 0.45f, DurationSeconds = 120f })
               .Then(new AdjustSatisfactionEffect { Delta = -0.08f })
               .Then(new AnnounceEffect { Text = "Blight has spoiled much of the stored food. Prices are climbing.", Severity = -1 })
            );

            // -----------------------------------------------------------------
            // A bumper harvest swells the granaries and floods the market, pulling
            // the price of grain down.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Bumper Harvest",
                Trigger = RuleTrigger.OnTick,
                Weight = 1f,
                CooldownSeconds = 150f
            }
               .When(new PredicateCondition { Test = () => C.EventBumperHarvest.Value })
               .When(new AtPeaceCondition())
               .Then(new AdjustStockEffect { Resource = ResourceType.grain, Amount = 60 })
               .Then(new AdjustStockEffect { Resource = ResourceType.food,  Amount = 40 })
               .Then(new AdjustPriceEffect { Resource = ResourceType.grain, PercentChange = -0.25f, DurationSeconds = 120f })
               .Then(new AdjustSatisfactionEffect { Delta = 0.04f })
               .Then(new AnnounceEffect { Text = "An exceptional harvest. The granaries are full and grain is cheap.", Severity = 1 })
            );

            // -----------------------------------------------------------------
            // A merchant convoy arrives and trades heavily.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Merchant Convoy",
                Trigger = RuleTrigger.OnTick,
                Weight = 1.2f,
                CooldownSeconds = 120f
            }
               .When(new PredicateCondition { Test = () => C.EventMerchantConvoy.Value && C.EnableTrade.Value })
               .When(new AtPeaceCondition())
               .Then(new AnnounceEffect { Text = "A large merchant convoy has reached the gates.", Severity = 1 })
               .Then(new RunCaravanEffect { CapacityMultiplier = 2.0f, Label = "The convoy" })
            );

            // -----------------------------------------------------------------
            // A random commodity's price jumps or collapses.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Price Shock",
                Trigger = RuleTrigger.OnTick,
                Weight = 1.4f,
                CooldownSeconds = 90f
            }
               .When(new PredicateCondition { Test = () => C.EventPriceShock.Value && C.EnablePricing.Value })
               .Then(new PriceShockEffect())
            );

            // -----------------------------------------------------------------
            // A festival: people need ale and food, but their spirits are high.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Festival",
                Trigger = RuleTrigger.OnTick,
                Weight = 0.9f,
                CooldownSeconds = 200f
            }
               .When(new PredicateCondition { Test = () => C.EventFestival.Value })
               .When(new AtPeaceCondition())
               .When(new MinPopulationCondition { Minimum = 10 })
               .When(new StockAboveCondition { Resource = ResourceType.ale, RatioThreshold = 0.5f })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.ale,  Percent = -0.40f })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.food, Percent = -0.15f })
               .Then(new AdjustSatisfactionEffect { Delta = 0.15f })
               .Then(new AnnounceEffect { Text = "The town holds a feast. The ale flows and spirits are high.", Severity = 1 })
            );

            // -----------------------------------------------------------------
            // A CAVE-IN: the mine collapses and some of the stock is lost. A
            // purely ECONOMIC mine disaster - no entity, animal or plant is
            // created. Only fires once the mine has produced something to lose,
            // so it never punishes a settlement that is not mining yet.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Mine Collapse",
                Trigger = RuleTrigger.OnTick,
                Weight = 0.8f,
                CooldownSeconds = 220f
            }
               .When(new PredicateCondition { Test = () => C.EventMineCollapse.Value })
               .When(new AtPeaceCondition())
               .When(new StockAboveCondition { Resource = ResourceType.stone, RatioThreshold = 0.2f })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.iron,  Percent = -0.25f })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.stone, Percent = -0.20f })
               .Then(new AdjustPriceEffect { Resource = ResourceType.iron, PercentChange = 0.50f, DurationSeconds = 150f })
               .Then(new AdjustSatisfactionEffect { Delta = -0.05f })
               .Then(new AnnounceEffect { Text = "A shaft has collapsed. Iron and stone are lost and the price of iron is rising.", Severity = -1 })
            );

            // -----------------------------------------------------------------
            // REFUGEES arrive from a raided settlement. They are mouths to feed
            // but also a source of a little coin.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Refugees",
                Trigger = RuleTrigger.OnTick,
                Weight = 1.0f,
                CooldownSeconds = 160f
            }
               .When(new PredicateCondition { Test = () => C.EventRefugees.Value })
               .When(new AtPeaceCondition())
               .When(new MinWaveCondition { Minimum = 1 })
               .Then(new AdjustStockPercentEffect { Resource = ResourceType.food, Percent = -0.12f })
               .Then(new AdjustGoldEffect { Amount = 90f })
               .Then(new AdjustSatisfactionEffect { Delta = 0.05f })
               .Then(new AnnounceEffect { Text = "Refugees from the countryside have been taken in. They ate well and paid what they could.", Severity = 0 })
            );

            // -----------------------------------------------------------------
            // A TRADE TOLL takes gold off the treasury - bandits on the road or a
            // corrupt toll-collector. Only on a reasonably wealthy treasury.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Bandit Toll",
                Trigger = RuleTrigger.OnTick,
                Weight = 1.0f,
                CooldownSeconds = 140f
            }
               .When(new PredicateCondition { Test = () => C.EventBanditToll.Value })
               .When(new MinGoldCondition { Minimum = 120f })
               .Then(new AdjustGoldPercentEffect { Percent = -0.08f, MaxAbsolute = 400f })
               .Then(new AnnounceEffect { Text = "Brigands on the trade road have taken their cut of the treasury.", Severity = -1 })
            );

            // -----------------------------------------------------------------
            // A ROYAL COMMISSION pays a premium price for war materiel. Sells
            // surplus war gear above the reserve floor for good gold.
            // -----------------------------------------------------------------
            Rules.Add(new EconomyRule
            {
                Name = "Royal Commission",
                Trigger = RuleTrigger.OnTick,
                Weight = 0.9f,
                CooldownSeconds = 240f
            }
               .When(new PredicateCondition { Test = () => C.EventRoyalCommission.Value })
               .When(new AtPeaceCondition())
               .Then(new RoyalCommissionEffect())
            );

            Log.Info("Economic rule engine built: " + Rules.Count + " rules registered.");
        }

        // =====================================================================
        // Ticking.
        // =====================================================================

        /// <summary>
        /// Fires every rule that uses <see cref="RuleTrigger.OnGameStart"/> whose
        /// cooldown and conditions allow it.
        /// </summary>
        public static void FireGameStartRules()
        {
            // Unlike Tick, this fires every eligible OnGameStart rule rather than one. It has no
            // chance roll, master switch or global cooldown, and it leaves Econ.LastEventAt
            // unchanged.
            float now = GameClock.SegmentNow;
            for (int i = 0; i < Rules.Count; i++)
            {
                EconomyRule r = Rules[i];
                if (r.Trigger != RuleTrigger.OnGameStart)
                    continue;
                if (r.CanExecute(now))
                    r.Execute(now);
            }
        }

        public static void Tick()
        {
            if (!C.MasterEnable.Value || !C.EnableEvents.Value)
                return;
            // Not before the economy is live - a fresh world or game load must
            // not fire an event before any stock or price exists to react to.
            if (!Rt.EconomyLive)
                return;

            float now = GameClock.SegmentNow;
            // This global cooldown spans all rules and applies on top of each rule's own
            // CooldownSeconds.
            if (now - Econ.LastEventAt < C.EventCooldownSeconds.Value)
                return;

            // One draw per tick at the stated percentage chance.
            float chance = C.EventChancePerCheck.Value * 0.01f;
            // EventChancePerCheck is a percentage: 25 gives 0.25. Zero or less never fires.
            if (chance <= 0f)
                return;
            // Random.value spans 0..1 inclusive, so a chance of 100 always passes.
            if (UnityEngine.Random.value > chance)
                return;

            // Build the eligible set and a weighted total.
            _eligible.Clear();
            float totalWeight = 0f;
            for (int i = 0; i < Rules.Count; i++)
            {
                EconomyRule r = Rules[i];
                if (r.Trigger != RuleTrigger.OnTick)
                    continue;
                if (!r.CanExecute(now))
                    continue;
                _eligible.Add(r);
                // A zero or negative weight is raised to 0.0001. The rule stays drawable at a tiny
                // chance, and the total stays positive. The selection loop below must use the same
                // clamp so the draw lines up with this total.
                totalWeight += Mathf.Max(0.0001f, r.Weight);
            }

            if (_eligible.Count == 0 || totalWeight <= 0f)
                return;

            // Weighted random selection.
            float draw = UnityEngine.Random.value * totalWeight;
            // Weights 1, 1.2 and 1.4 total 3.6, so the last rule is chosen with 1.4/3.6, about
            // 39%. Defaulting to the last entry covers a draw left just above zero by float
            // rounding.
            EconomyRule chosen = _eligible[_eligible.Count - 1];
            for (int i = 0; i < _eligible.Count; i++)
            {
                draw -= Mathf.Max(0.0001f, _eligible[i].Weight);
                if (draw <= 0f)
                {
                    chosen = _eligible[i];
                    break;
                }
            }

            // Only the chosen rule's LastExecuted changes. The other eligible rules keep their
            // cooldown state.
            chosen.Execute(now);
            Econ.LastEventAt = now;
            Econ.TicksEvent++;
        }

        /// <summary>Force-fires a rule by name, bypassing its cooldown and conditions.</summary>
        public static bool FireByName(string name)
        {
            // Matches names exactly and case-sensitively, and fires only the first match. It skips
            // the master switch, chance roll and live-economy check. It sets the global cooldown
            // so natural events wait after a forced one, but it does not increment TicksEvent.
            float now = GameClock.SegmentNow;
            for (int i = 0; i < Rules.Count; i++)
            {
                if (Rules[i].Name != name)
                    continue;
                Rules[i].Execute(now);
                Econ.LastEventAt = now;
                return true;
            }
            return false;
        }
    }
}
