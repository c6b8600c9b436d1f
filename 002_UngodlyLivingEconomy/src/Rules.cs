/*
 * Building blocks for rules: each Condition subclass answers one yes/no question about the economy
 * or the game from Econ and Rt reads, and Effect subclasses apply one change. Conditions read live
 * state on every call and keep nothing between calls beyond their public settings.
 */
using System;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    // Minimal inheritable interfaces. Implementations are ordinary subclasses.
    public abstract class Condition
    {
        /// <summary>Evaluated on the same tick the rule fires, so it must be cheap.</summary>
        public abstract bool Evaluate();
    }

    public sealed class StockBelowCondition : Condition
    {
        public ResourceType Resource;
        public float RatioThreshold = 0.25f;
        public override bool Evaluate()
        {
            Commodity c = Econ.Get(Resource);
            // False when the commodity slot is empty. The test is strict, so a ratio exactly at
            // the threshold fails. Example: 20 in stock against a target of 100 gives 0.2, which
            // is below 0.25.
            return c != null && c.StockRatio < RatioThreshold;
        }
    }

    public sealed class StockAboveCondition : Condition
    {
        public ResourceType Resource;
        public float RatioThreshold = 2f;
        public override bool Evaluate()
        {
            Commodity c = Econ.Get(Resource);
            return c != null && c.StockRatio > RatioThreshold;
        }
    }

    public sealed class RandomRollCondition : Condition
    {
        public float Chance = 0.5f;
        public override bool Evaluate()
        {
            // Random.value runs from 0 to 1 inclusive, so a Chance of 1 or more always passes and
            // a Chance of 0 passes only on an exact 0.
            return UnityEngine.Random.value <= Chance;
        }
    }

    public sealed class AtPeaceCondition : Condition
    {
        public override bool Evaluate()
        {
            return !Rt.AttackInProgress;
        }
    }

    public sealed class MinPopulationCondition : Condition
    {
        public int Minimum = 1;
        public override bool Evaluate()
        {
            return Econ.Population >= Minimum;
        }
    }

    public sealed class MinWaveCondition : Condition
    {
        public int Minimum = 1;
        public override bool Evaluate()
        {
            return Rt.CurrentWave >= Minimum;
        }
    }

    public sealed class MinGoldCondition : Condition
    {
        public float Minimum;
        public override bool Evaluate()
        {
            return Rt.Gold >= Minimum;
        }
    }

    public sealed class PredicateCondition : Condition
    {
        public Func<bool> Test;
        public override bool Evaluate()
        {
            // An unset test passes.
            return Test == null || Test();
        }
    }

    public abstract class Effect
    {
        /// <summary>Apply the change synchronously. Nothing here may throw past a try in the caller.</summary>
        public abstract void Apply();
    }
}
