using UnityEngine;

namespace UngodlyReignfallAI
{
    public enum CurveType : byte
    {
        /// <summary>y = slope * (x - xShift) + yShift</summary>
        Linear,
        /// <summary>y = slope * (x - xShift) ^ exponent + yShift</summary>
        Polynomial,
        /// <summary>A sigmoid around 0.5 whose steepness is (exponent * 12).</summary>
        Logistic,
        /// <summary>Logit curve centered on 0.5.</summary>
        Logit,
        /// <summary>Normal (gaussian) distribution centered on 0.5, spread by exponent.</summary>
        Normal,
        /// <summary>A sine wave. The exponent is ignored.</summary>
        Sine,
    }

    /// <summary>
    /// Maps a [0,1] input to a [0,1] output.
    /// </summary>
    public struct ResponseCurve
    {
        public CurveType Type;
        public float Slope;
        public float Exponent;
        /// <summary>Horizontal shift, [0,1].</summary>
        public float XShift;
        /// <summary>Vertical shift, [0,1].</summary>
        public float YShift;

        public ResponseCurve(CurveType type, float slope, float exponent, float xShift, float yShift)
        {
            Type = type;
            Slope = slope;
            Exponent = exponent;
            XShift = xShift;
            YShift = yShift;
        }

        /// <summary>
        /// Identity maps x to x; Inverse maps x to 1 - x.
        /// </summary>
        public static ResponseCurve Identity { get { return new ResponseCurve(CurveType.Linear, 1f, 1f, 0f, 0f); } }
        public static ResponseCurve Inverse { get { return new ResponseCurve(CurveType.Linear, -1f, 1f, 0f, 1f); } }

        public float Evaluate(float input)
        {
            float y;
            switch (Type)
            {
                case CurveType.Linear:
                    y = Slope * (input - XShift) + YShift;
                    break;
                case CurveType.Polynomial:
                    // A negative base with a fractional exponent gives NaN, which Sanitize turns
                    // into 0.
                    y = Slope * Mathf.Pow(input - XShift, Exponent) + YShift;
                    break;
                case CurveType.Logistic:
                    // With exponent 1 the steepness is 12, and input 0.5 yields Slope / 2 +
                    // YShift.
                    y = Slope / (1f + Mathf.Exp(-12f * Exponent * (input - 0.5f - XShift))) + YShift;
                    break;
                case CurveType.Logit:
                    var x = input - XShift; // Not clamped: the poles are left to the sanitizer below
                    // At x = 0.75 with slope 1: ln 3 / 10 + 0.5 ≈ 0.61. x = 0 or 1 gives an
                    // infinity, which Sanitize maps to 0 or 1.
                    y = Slope * Mathf.Log(x / (1f - x)) / 10f + 0.5f + YShift;
                    break;
                case CurveType.Normal:
                    var pos = input - XShift - 0.5f;
                    // Exponent 1 at input 0.7: pos 0.2 and exp(-1.2) ≈ 0.30.
                    y = Slope * Mathf.Exp(-30f * Exponent * pos * pos) + YShift;
                    break;
                case CurveType.Sine:
                    // With slope 1, input 0.25 peaks at 1 and 0.75 falls to 0.
                    y = 0.5f * Slope * Mathf.Sin(2f * Mathf.PI * (input - XShift)) + 0.5f + YShift;
                    break;
                default:
                    y = input;
                    break;
            }
            return Sanitize(y);
        }

        /// <summary>NaN and both infinities become 0 or 1, and the result is clamped to [0,1].</summary>
        public static float Sanitize(float y)
        {
            if (float.IsNaN(y)) return 0f;
            if (float.IsPositiveInfinity(y)) return 1f;
            if (float.IsNegativeInfinity(y)) return 0f;
            if (y < 0f) return 0f;
            if (y > 1f) return 1f;
            return y;
        }
    }
}
