/*
 * A rule holds a trigger, a cooldown, a weight and ordered lists of conditions and effects. A
 * caller checks CanExecute(now), then calls Execute(now), which applies the effects in insertion
 * order and stamps LastExecuted, the time later cooldown checks measure from. When and Then append
 * to the lists and return the same instance, so rules can be built in one chained expression.
 */
using System;
using System.Collections.Generic;

namespace UngodlyLivingEconomy
{
    public sealed class EconomyRule
    {
        public string   Name;
        public float    CooldownSeconds;
        public RuleTrigger Trigger = RuleTrigger.OnTick;

        public readonly List<Condition> Conditions = new List<Condition>();
        public readonly List<Effect>    Effects    = new List<Effect>();

        /// <summary>Segment time (seconds since world start) of the last execution.</summary>
        public float LastExecuted = -99999f;

        /// <summary>Selection weight for weighted random choice. Higher = more likely.</summary>
        public float Weight = 1f;

        public EconomyRule() { }

        public bool CanExecute(float now)
        {
            // A cooldown of zero or less disables the check. With LastExecuted 100, cooldown 180
            // and now 250, only 150 has elapsed, so the result is false. The initial LastExecuted
            // of -99999 lets the first check pass.
            if (CooldownSeconds > 0f && now - LastExecuted < CooldownSeconds)
                return false;

            // Null conditions are skipped, and a rule with no conditions is gated only by its
            // cooldown.
            for (int i = 0; i < Conditions.Count; i++)
            {
                if (Conditions[i] == null)
                    continue;
                if (!Conditions[i].Evaluate())
                    return false;
            }
            return true;
        }

        public void Execute(float now)
        {
            for (int i = 0; i < Effects.Count; i++)
            {
                if (Effects[i] == null)
                    continue;
                // Each effect is isolated, so one that throws is logged and the rest still run.
                try
                {
                    Effects[i].Apply();
                }
                catch (Exception ex)
                {
                    Log.Ex("Rule '" + Name + "' effect", ex);
                }
            }
            // The timestamp is set even if some effects failed.
            LastExecuted = now;
        }

        // ---------------------------------------------------------------------
        // Fluent helpers.
        // ---------------------------------------------------------------------
        public EconomyRule When(Condition c)
        {
            // Null entries are accepted here and skipped during evaluation and execution.
            Conditions.Add(c);
            return this;
        }

        public EconomyRule Then(Effect e)
        {
            Effects.Add(e);
            return this;
        }
    }
}
