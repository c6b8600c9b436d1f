/*
 * Vector helpers for the horizontal plane that ignore y.
 */
using UnityEngine;

namespace UngodlyReignfallAI
{
    public static class MathX
    {
        /// <summary>Horizontal distance. Everything in this game fights on one plane.</summary>
        public static float FlatDist(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }

        /// <summary>
        /// The squared form skips the square root, for distance comparisons.
        /// </summary>
        public static float FlatDistSqr(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        public static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        /// <summary>
        /// Unit direction from one point to the other on XZ; it returns zero when the points are
        /// within 0.0001 horizontally, so callers never get NaN.
        /// </summary>
        public static Vector3 FlatDir(Vector3 from, Vector3 to)
        {
            var d = new Vector3(to.x - from.x, 0f, to.z - from.z);
            float m = d.magnitude;
            return m > 0.0001f ? d / m : Vector3.zero;
        }

        public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }

        /// <summary>
        /// True only when all three components are neither NaN nor infinite.
        /// </summary>
        public static bool Finite(Vector3 v)
        {
            return !(float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z)
                     || float.IsInfinity(v.x) || float.IsInfinity(v.y) || float.IsInfinity(v.z));
        }
    }
}
