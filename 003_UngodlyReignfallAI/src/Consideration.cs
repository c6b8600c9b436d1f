using System;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// A named factor. It reads a raw input from the context and turns it into a [0,1] desire
    /// through its response curve.
    /// </summary>
    /// <typeparam name="T">The consumer-defined context type.</typeparam>
    public sealed class Consideration<T> where T : class
    {
        public readonly string Name;
        public readonly Func<T, float> Input;
        public float Min;
        public float Max;
        public ResponseCurve Curve;

        /// <summary>Last evaluated score.</summary>
        public float LastScore;

        public Consideration(string name, Func<T, float> input, float min, float max, ResponseCurve curve)
        {
            Name = name;
            Input = input;
            Min = min;
            Max = max;
            Curve = curve;
        }

        /// <summary>Normalizes the raw input and runs it through the curve.</summary>
        public float Score(T ctx)
        {
            var raw = Input(ctx);
            float normalized;
            // Min 0, Max 20 and raw 5 give 0.25.
            if (Max > Min)
            {
                normalized = (raw - Min) / (Max - Min);
            }
            else
            {
                normalized = raw; // Empty range: the input is assumed to be 0..1 already
            }
            // NaN and out-of-range inputs are forced into [0,1] before the curve.
            if (float.IsNaN(normalized)) normalized = 0f;
            if (normalized < 0f) normalized = 0f; else if (normalized > 1f) normalized = 1f;

            var value = Curve.Evaluate(normalized);
            // Overwritten on every call, so a shared instance reports the last context scored.
            LastScore = value;
            return value;
        }
    }
}
