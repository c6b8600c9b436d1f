/*
 * Build copies the roster into the parallel arrays _chars and _pos. It buckets each index under
 * the cell floor(x/cell), floor(z/cell) in _cells. Queries visit every cell overlapping a square
 * around the point and filter by squared flat distance. EnsureBuilt rebuilds when the frame or the
 * roster count changes, and Invalidate forces the next query to rebuild. _maxReach widens searches
 * so that large characters are found when their body, but not their centre, lies inside the
 * radius.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyReignfallAI {
    // A uniform grid over the character roster, rebuilt at most once per frame, so enemy, neighbour
    // and strength queries read a few cells instead of scanning every character.
    public static class Spatial {
        /// <summary>
        /// After 900 rebuilds the dictionary is emptied on the next build, which discards buckets
        /// for cells nobody occupies anymore.
        /// </summary>
        private static int _clearCounter;
        private static int _size;

        public static int Size { get { return _size; } }

        public static float MaxReach { get { return _maxReach; } }

        /// <summary>
        /// Since the shifted cx has zero low bits, XOR with the uint cz acts as OR. The cast keeps
        /// a negative cz from overwriting cx.
        /// </summary>
        private static long Key(int cx, int cz) { return (long)cx << 32 ^ (uint)cz; }

        public static void Invalidate() { _builtFrame = -1; }

        private static void EnsureBuilt() {
            EntityManager em = EntityManager.instance;
            int count = em != null && em.allCharacters != null ? em.allCharacters.Count : 0;
            // Within one frame, a changed roster count still forces a rebuild.
            if (_builtFrame == Time.frameCount && _builtCount == count) return;
            Build(em, count);
        }

        private static void Build(EntityManager em, int count) {
            Telemetry.GridRebuilds++;
            _builtFrame = Time.frameCount;
            _builtCount = count;
            // Cell size is at least 1 and defaults to 8 when the config entry is absent. A new
            // size invalidates every key, so all buckets are dropped.
            float cellSize = C.GridCellSize != null ? Mathf.Max(1f, C.GridCellSize.Value) : 8f;
            if (!Mathf.Approximately(cellSize, _cell)) { _cells.Clear(); _cell = cellSize; }
            _inv = 1f / _cell;
            if (++_clearCounter > 900) { _cells.Clear(); _clearCounter = 0; }
            // Buckets are emptied but kept, so their lists are reused.
            foreach (KeyValuePair<long, List<int>> cell in _cells) cell.Value.Clear();
            if (_chars.Length < count) {
                // Grows to the next power of two above count. For example, 600 characters gives
                // 1024 slots.
                int capacity = Mathf.NextPowerOfTwo(count + 1);
                _chars = new Character[capacity];
                _pos = new Vector3[capacity];
            }
            _size = count;
            float maxReach = 1f;
            for (int i = 0; i < count; i++) {
                Character ch = em.allCharacters[i];
                _chars[i] = ch;
                // Null or transformless characters keep their slot but are never bucketed, so
                // queries do not see them.
                if (ch == null || ch.myTransform == null) continue;
                Vector3 position = ch.myTransform.position;
                _pos[i] = position;
                float reach = ch.characterRadius;
                if (ch.customCollider && ch.hitColliders != null) {
                    for (int k = 0; k < ch.hitColliders.Count; k++) {
                        Collider col = ch.hitColliders[k];
                        if (col == null) continue;
                        Bounds bounds = col.bounds;
                        // The collider's offset from the character plus its larger horizontal
                        // half-extent times about √2. For an offset of 2 and an extent of 1.5,
                        // that is 2 + 2.12 = 4.12.
                        float r = MathX.FlatDist(bounds.center, position) + Mathf.Max(bounds.extents.x, bounds.extents.z) * 1.4143f;
                        if (r > reach) reach = r;
                    }
                }
                if (reach > maxReach) maxReach = reach;
                long key = Key(Mathf.FloorToInt(position.x * _inv), Mathf.FloorToInt(position.z * _inv));
                List<int> bucket;
                if (!_cells.TryGetValue(key, out bucket)) { bucket = new List<int>(8); _cells[key] = bucket; }
                bucket.Add(i);
            }
            _maxReach = maxReach;
        }

        // Enemies within range of self, in roster order.
        public static List<Character> EnemiesInRange(Character self, float range) {
            List<Character> result = new List<Character>();
            if (self == null) return result;
            EnsureBuilt();
            Telemetry.GridQueries++;
            Vector3 center = self.myTransform.position;
            // Pads the cell search with self radius, max reach and 1. DistanceFromCharacter then
            // makes the exact range test.
            float radius = range + self.characterRadius + _maxReach + 1f;
            // A negative range can make the radius negative, which returns an empty list.
            if (radius < 0f) return result;
            float radiusSqr = radius * radius;
            Team team = self.team;
            _scratch.Clear();
            int minX = Mathf.FloorToInt((center.x - radius) * _inv);
            int maxX = Mathf.FloorToInt((center.x + radius) * _inv);
            int minZ = Mathf.FloorToInt((center.z - radius) * _inv);
            int maxZ = Mathf.FloorToInt((center.z + radius) * _inv);
            for (int cx = minX; cx <= maxX; cx++)
                for (int cz = minZ; cz <= maxZ; cz++) {
                    List<int> bucket;
                    if (!_cells.TryGetValue(Key(cx, cz), out bucket)) continue;
                    for (int k = 0; k < bucket.Count; k++) {
                        int idx = bucket[k];
                        Character other = _chars[idx];
                        if (other == null) continue;
                        if (!Character.IsEnemyTeam(team, other.team)) continue;
                        if (MathX.FlatDistSqr(_pos[idx], center) > radiusSqr) continue;
                        if (self.DistanceFromCharacter(other) <= range) _scratch.Add(idx);
                    }
                }
            // Sorting the indices restores roster order, whatever order the cells were visited in.
            _scratch.Sort();
            for (int i = 0; i < _scratch.Count; i++) result.Add(_chars[_scratch[i]]);
            return result;
        }

        // Live characters near p that are (wantTeam) or are not (!wantTeam) on the given team.
        public static void Near(Vector3 p, float radius, Team team, bool wantTeam, List<Character> into) {
            into.Clear();
            EnsureBuilt();
            float reach = radius + _maxReach;
            float reachSqr = reach * reach;
            int minX = Mathf.FloorToInt((p.x - reach) * _inv);
            int maxX = Mathf.FloorToInt((p.x + reach) * _inv);
            int minZ = Mathf.FloorToInt((p.z - reach) * _inv);
            int maxZ = Mathf.FloorToInt((p.z + reach) * _inv);
            for (int cx = minX; cx <= maxX; cx++)
                for (int cz = minZ; cz <= maxZ; cz++) {
                    List<int> bucket;
                    if (!_cells.TryGetValue(Key(cx, cz), out bucket)) continue;
                    for (int k = 0; k < bucket.Count; k++) {
                        int idx = bucket[k];
                        Character ch = _chars[idx];
                        if (ch == null || !ch.status.isAlive) continue;
                        // When wantTeam is false, every other team is kept, not just teams that
                        // IsEnemyTeam would call enemies.
                        if ((ch.team == team) != wantTeam) continue;
                        if (MathX.FlatDistSqr(_pos[idx], p) > reachSqr) continue;
                        into.Add(ch);
                    }
                }
        }

        // Summed health of fighting characters within radius, split by team.
        public static void Strength(Vector3 p, float radius, Team team, out float friendly, out float hostile) {
            friendly = 0f;
            hostile = 0f;
            EnsureBuilt();
            float radiusSqr = radius * radius;
            int minX = Mathf.FloorToInt((p.x - radius) * _inv);
            int maxX = Mathf.FloorToInt((p.x + radius) * _inv);
            int minZ = Mathf.FloorToInt((p.z - radius) * _inv);
            int maxZ = Mathf.FloorToInt((p.z + radius) * _inv);
            for (int cx = minX; cx <= maxX; cx++)
                for (int cz = minZ; cz <= maxZ; cz++) {
                    List<int> bucket;
                    if (!_cells.TryGetValue(Key(cx, cz), out bucket)) continue;
                    for (int k = 0; k < bucket.Count; k++) {
                        int idx = bucket[k];
                        Character ch = _chars[idx];
                        if (ch == null || !ch.status.isAlive || ch.traits.noFight) continue;
                        if (MathX.FlatDistSqr(_pos[idx], p) > radiusSqr) continue;
                        float health = Mathf.Max(0f, ch.stats.health);
                        if (ch.team == team) friendly += health;
                        else hostile += health;
                    }
                }
        }

        private static int _builtFrame = -1;
        private static int _builtCount = -1;
        private static float _cell = 8f;
        private static float _inv = 0.125f;
        private static float _maxReach = 1f;
        private static Character[] _chars = new Character[512];
        private static Vector3[] _pos = new Vector3[512];
        private static readonly Dictionary<long, List<int>> _cells = new Dictionary<long, List<int>>(1024);
        /// <summary>
        /// The index buffer is reused by every EnemiesInRange call.
        /// </summary>
        private static readonly List<int> _scratch = new List<int>(128);
    }
}
