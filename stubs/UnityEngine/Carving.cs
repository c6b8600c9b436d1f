// Stand-in for Unity's NavMeshObstacle and NavMeshQueryFilter (UnityEngine.AI): a carving obstacle
// cuts a round hole (radius around its position, on the ground plane) out of the walk mesh.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshObstacle : Behaviour
    {
        static readonly List<NavMeshObstacle> _all = new List<NavMeshObstacle>();
        public float radius = 0.5f;
        public bool carving;

        void OnEnable() { if (!_all.Contains(this)) _all.Add(this); }
        void OnDisable() { _all.Remove(this); }
        void OnDestroy() { _all.Remove(this); }

        static NavMeshObstacle Holding(Vector3 p)
        {
            foreach (var o in _all)
                if (o.carving && o.isActiveAndEnabled && Flat(p - o.transform.position).sqrMagnitude < o.radius * o.radius) return o;
            return null;
        }
        static Vector3 Flat(Vector3 v) { return new Vector3(v.x, 0f, v.z); }

        internal static bool Inside(Vector3 p) { return Holding(p) != null; }

        /// <summary>The nearest point outside every hole (a few steps out through touching holes).</summary>
        internal static Vector3 PushOut(Vector3 p)
        {
            for (int i = 0; i < 4; i++)
            {
                var o = Holding(p);
                if (o == null) return p;
                Vector3 c = o.transform.position, d = Flat(p - c);
                if (d.sqrMagnitude < 1e-6f) d = Vector3.forward;
                p = new Vector3(c.x, p.y, c.z) + d.normalized * (o.radius + 0.05f);
            }
            return p;
        }

        /// <summary>The share of the segment walked before it enters a hole (1 when it never does).</summary>
        internal static float FirstHit(Vector3 a, Vector3 b)
        {
            float best = 1f;
            Vector3 d = Flat(b - a);
            foreach (var o in _all)
            {
                if (!o.carving || !o.isActiveAndEnabled) continue;
                Vector3 f = Flat(a - o.transform.position);
                float A = d.sqrMagnitude, B = 2f * Vector3.Dot(f, d), C = f.sqrMagnitude - o.radius * o.radius;
                if (C < 0f) return 0f;
                float disc = B * B - 4f * A * C;
                if (A < 1e-9f || disc < 0f) continue;
                float t = (-B - Mathf.Sqrt(disc)) / (2f * A);
                if (t >= 0f && t < best) best = t;
            }
            return best;
        }
    }

    public struct NavMeshQueryFilter
    {
        float[] _costs;
        public int areaMask { get; set; }
        public int agentTypeID { get; set; }
        internal static float[] DefaultCosts() { var c = new float[32]; for (int i = 0; i < c.Length; i++) c[i] = 1f; return c; }
        public float GetAreaCost(int areaIndex) { return _costs == null ? 1f : _costs[areaIndex]; }
        public void SetAreaCost(int areaIndex, float cost) { if (_costs == null) _costs = DefaultCosts(); _costs[areaIndex] = cost; }
    }
}
