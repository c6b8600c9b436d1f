using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Selects the best scoring decision for a context.
    /// </summary>
    public sealed class DecisionMaker<T> where T : class
    {
        public readonly Decision<T>[] Decisions;
        /// <summary>
        /// Indices into Decisions, highest weight first, so strong decisions raise the threshold
        /// early.
        /// </summary>
        private readonly int[] _order;

        public CompensationMethod Method = CompensationMethod.CompensationFactor;

        /// <summary>
        /// The last decision is treated as worth at least this many times its raw score. 1.3
        /// lets a previous decision survive a challenger that is 30% better than it, and 1.0
        /// removes the bonus altogether.
        /// </summary>
        public float MomentumBonus = 1.25f;

        public DecisionMaker(params Decision<T>[] decisions)
        {
            Decisions = decisions ?? new Decision<T>[0];
            _order = new int[Decisions.Length];
            for (int i = 0; i < _order.Length; i++) _order[i] = i;
            SortByWeight();
        }

        /// <summary>Insertion sort by weight, descending.</summary>
        public void SortByWeight()
        {
            for (int i = 1; i < _order.Length; i++)
            {
                int current = _order[i];
                float w = Decisions[current].Weight;
                int j = i - 1;
                // Strict comparison keeps equal weights in their given order. Call SortByWeight
                // again after changing a Weight.
                while (j >= 0 && Decisions[_order[j]].Weight < w)
                {
                    _order[j + 1] = _order[j];
                    j--;
                }
                _order[j + 1] = current;
            }
        }

        /// <summary>
        /// The id of the winning decision. Its score is returned with out.
        /// </summary>
        public int Evaluate(T ctx, int lastDecisionId, out float bestScore)
        {
            bestScore = 0f;
            int best = -1;
            // A bonus at or near 0 would divide by zero below, so it falls back to 1.
            var bonus = MomentumBonus > 0.0001f ? MomentumBonus : 1f;

            for (int i = 0; i < _order.Length; i++)
            {
                var decision = Decisions[_order[i]];
                bool isPrevious = decision.Id == lastDecisionId;

                // The bail-out works on raw scores. The previous decision's threshold is divided
                // by the bonus, and its final score is amplified by the same factor afterwards,
                // which makes it harder to unseat.
                float minToBeat = isPrevious ? bestScore / bonus : bestScore;
                // With bestScore 0.6 and bonus 1.25 the previous decision needs a raw score above
                // 0.48; a raw 0.5 becomes 0.625 and wins.
                float raw = decision.Score(ctx, minToBeat, Method);
                if (isPrevious) raw *= bonus;

                // Strict comparison: on a tie the earlier, heavier decision stays.
                if (raw > bestScore)
                {
                    bestScore = raw;
                    best = decision.Id;
                }
            }
            // -1 when no decision scored above 0.
            return best;
        }

        /// <summary>The decision with a given id, or null.</summary>
        public Decision<T> ById(int id)
        {
            for (int i = 0; i < Decisions.Length; i++)
            {
                // The first match wins if ids repeat.
                if (Decisions[i].Id == id) return Decisions[i];
            }
            return null;
        }
    }
}
