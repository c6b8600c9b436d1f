using UnityEngine;

namespace UngodlyReignfallAI
{
    public enum CompensationMethod : byte
    {
        /// <summary>Plain multiplication of the [0,1] scores.</summary>
        None,
        /// <summary>Multiplicative compensation factor.</summary>
        CompensationFactor,
        /// <summary>Geometric mean, computed in the log domain to avoid underflow.</summary>
        GeometricMean,
    }

    /// <summary>
    /// Bundles considerations, a compensation method and a final weighting into a
    /// desirability score.
    /// </summary>
    public sealed class Decision<T> where T : class
    {
        public readonly string Name;
        public readonly int Id;
        public float Weight;
        public readonly Consideration<T>[] Considerations;

        /// <summary>Last evaluated score.</summary>
        public float LastScore;

        private readonly float _compensationFactor;

        public Decision(string name, int id, float weight, params Consideration<T>[] considerations)
        {
            Name = name;
            Id = id;
            Weight = weight;
            Considerations = considerations ?? new Consideration<T>[0];
            var n = Considerations.Length;
            // Six considerations give 1 - 1/6 ≈ 0.83; a single one gives 0, so no make-up.
            _compensationFactor = n > 0 ? 1f - (1f / n) : 0f;
        }

        /// <summary>
        /// Desirability scaled by the weight, or 0 when it cannot beat minToBeat.
        /// </summary>
        public float Score(T ctx, float minToBeat, CompensationMethod method)
        {
            if (minToBeat < 0f) minToBeat = 0f;
            int n = Considerations.Length;

            // Scores never exceed 1 before weighting, so a weight at or below the threshold cannot
            // win.
            if (Weight <= minToBeat || n == 0)
            {
                LastScore = 0f;
                return 0f;
            }

            float weightedMinToBeat = minToBeat / Weight; // Bail-out threshold for the unweighted score

            if (method == CompensationMethod.GeometricMean)
            {
                float logSum = 0f;
                // The mean beats the threshold only while the product stays above threshold^n.
                float logMin = weightedMinToBeat > 0f ? n * Mathf.Log(weightedMinToBeat) : float.NegativeInfinity;
                for (int i = 0; i < n; i++)
                {
                    float s = Considerations[i].Score(ctx);
                    // Log of 0 is undefined, and any zero factor makes the mean 0.
                    if (s <= 0f)
                    {
                        LastScore = 0f;
                        return 0f;
                    }
                    logSum += Mathf.Log(s);
                    // Each log is at most 0, so the sum only falls and an early bail-out is final.
                    if (logSum <= logMin)
                    {
                        LastScore = 0f;
                        return 0f;
                    }
                }
                float geo = Mathf.Exp(logSum / n) * Weight;
                LastScore = geo;
                return geo;
            }

            float product = 1f;
            for (int i = 0; i < n; i++)
            {
                var c = Considerations[i];
                float s = c.Score(ctx);
                if (method == CompensationMethod.CompensationFactor)
                {
                    // s = 0.5 with factor 0.83 becomes about 0.71; the result stays within [0,1],
                    // so the product never grows.
                    float makeUp = (1f - s) * _compensationFactor;
                    s += s * makeUp;
                }
                product *= s;
                // No factor exceeds 1, so a product at or below the threshold cannot recover.
                if (product <= weightedMinToBeat)
                {
                    LastScore = 0f;
                    return 0f;
                }
            }

            float score = product * Weight;
            LastScore = score;
            return score;
        }
    }
}
