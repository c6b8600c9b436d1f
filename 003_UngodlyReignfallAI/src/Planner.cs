/*
 * Runs A* searches over integer-indexed graphs that an IPlanProblem supplies, one request at a
 * time, with the work split across budgeted Step calls. Requests wait in a FIFO queue. Step moves
 * one into the current slot, Begin seeds the search, the loop pops the lowest f-key from a binary
 * min-heap and relaxes successors, and Finish rebuilds the path from parent links. The per-node
 * arrays are shared by all requests and are reset lazily through a generation stamp. Planning
 * holds two shared planners and stamps each request before queueing it on Main.
 */
using System;
using System.Collections.Generic;

namespace UngodlyReignfallAI
{
    // Reusable bounded A*. Usage is Enqueue -> repeated Step(budget) -> read Status/Path.
    // Solve(...) drives a single request to completion synchronously.
    public sealed class Planner
    {
        readonly Queue<PlanRequest> _queue = new Queue<PlanRequest>();
        PlanRequest _cur;

        /// <summary>
        /// Per-node search state indexed by node id; an entry counts only while its _stamp equals
        /// _gen, so incrementing _gen invalidates every node at once.
        /// </summary>
        float[] _g = new float[0]; int[] _parent = new int[0]; int[] _stamp = new int[0]; bool[] _closed = new bool[0];
        int _gen;
        /// <summary>
        /// Binary min-heap kept as parallel node and f-key arrays, starting at 256 slots and
        /// doubling when full.
        /// </summary>
        int[] _hNode = new int[256]; float[] _hKey = new float[256]; int _hCount;
        /// <summary>
        /// Node with the lowest heuristic expanded so far, used as the path end when a search stops
        /// on the node limit.
        /// </summary>
        int _bestNode; float _bestH;
        /// <summary>
        /// Scratch buffers that Expand writes successors and edge costs into, fixed at 16 entries.
        /// </summary>
        readonly int[] _succ = new int[16];
        readonly float[] _cost = new float[16];

        /// <summary>
        /// Includes the request currently being searched as well as those waiting.
        /// </summary>
        public int QueueLength { get { return _queue.Count + (_cur != null ? 1 : 0); } }
        public int TotalPlans { get; private set; }

        // False when the request is invalid or the queue limit is reached (the request is then marked failed).
        public bool Enqueue(PlanRequest r, int queueLimit)
        {
            if (r == null || r.Problem == null) return false;
            if (QueueLength >= queueLimit) { r.Status = PlanStatus.Failed; return false; }
            r.Status = PlanStatus.Waiting;
            r.Path.Clear(); r.NodesUsed = 0;
            _queue.Enqueue(r);
            return true;
        }

        public void Solve(PlanRequest r, int maxNodes)
        {
            // Any queued or in-progress request is marked Failed, so this one runs alone.
            Clear();
            if (r == null || r.Problem == null) return;
            r.Status = PlanStatus.Waiting;
            r.Path.Clear(); r.NodesUsed = 0;
            _queue.Enqueue(r);
            int guard = 0;
            // Each Step may expand up to 1 << 20 (1048576) nodes, and the guard caps the loop at
            // one million Step calls.
            while (!r.Done && guard++ < 1000000)
            {
                if (Step(1 << 20, maxNodes) == 0 && _cur == null && _queue.Count == 0) break;
            }
            if (!r.Done) r.Status = PlanStatus.Failed;
        }

        public void Clear()
        {
            while (_queue.Count > 0) _queue.Dequeue().Status = PlanStatus.Failed;
            if (_cur != null) { _cur.Status = PlanStatus.Failed; _cur = null; }
        }

        // Expand up to `budget` nodes. Returns the number expanded.
        public int Step(int budget, int maxNodes)
        {
            int done = 0;
            while (done < budget)
            {
                if (_cur == null)
                {
                    if (_queue.Count == 0) break;
                    Begin(_queue.Dequeue());
                    // Begin has already finished the request with InvalidStart and cleared _cur.
                    if (_cur == null) continue;            // invalid start: finished already
                }
                // maxNodes limits expansions per request; at the limit the best-heuristic node
                // becomes the path end.
                if (_cur.NodesUsed >= maxNodes) { Finish(PlanStatus.Partial); continue; }

                int node; float f;
                if (!Pop(out node, out f)) { Finish(PlanStatus.Failed); continue; }
                // Improved keys are pushed again instead of being updated in place, so older heap
                // entries for a closed node are skipped here and do not use budget.
                if (_closed[node]) continue;               // stale entry
                _closed[node] = true;
                done++; _cur.NodesUsed++;

                IPlanProblem p = _cur.Problem;
                if (p.IsGoal(node)) { _bestNode = node; Finish(PlanStatus.Complete); continue; }

                float h = p.Heuristic(node);
                if (h < _bestH) { _bestH = h; _bestNode = node; }

                int n = p.Expand(node, _succ, _cost);
                float gNode = _g[node];
                for (int i = 0; i < n; i++)
                {
                    int s = _succ[i]; float c = _cost[i];
                    // Ids outside the arrays and non-positive costs are ignored.
                    if (s < 0 || s >= _g.Length || c <= 0f) continue;
                    float tentative = gNode + c;
                    // First visit in this generation, so values left by earlier searches are
                    // overwritten.
                    if (_stamp[s] != _gen)
                    {
                        _stamp[s] = _gen; _closed[s] = false;
                        _g[s] = tentative; _parent[s] = node;
                        Push(s, tentative + p.Heuristic(s));
                    }
                    else if (!_closed[s] && tentative < _g[s])
                    {
                        // Only open nodes take a cheaper g; a closed node is never reopened.
                        _g[s] = tentative; _parent[s] = node;
                        Push(s, tentative + p.Heuristic(s));
                    }
                }
            }
            return done;
        }

        void Begin(PlanRequest r)
        {
            _cur = r;
            r.Status = PlanStatus.Generating;
            IPlanProblem p = r.Problem;
            int cap = p.Capacity;
            if (cap <= 0 || r.Start < 0 || r.Start >= cap || !p.IsValidStart(r.Start)) { Finish(PlanStatus.InvalidStart); return; }

            // The arrays only grow; new arrays have zeroed stamps, so _gen restarts at 0 and
            // becomes 1 below.
            if (_g.Length < cap)
            {
                _g = new float[cap]; _parent = new int[cap]; _stamp = new int[cap]; _closed = new bool[cap];
                _gen = 0;
            }
            _gen++;
            // Clearing the stamps before the counter overflows keeps old stamps from matching the
            // restarted value 1.
            if (_gen == int.MaxValue) { Array.Clear(_stamp, 0, _stamp.Length); _gen = 1; }

            _hCount = 0;
            _stamp[r.Start] = _gen; _closed[r.Start] = false;
            _g[r.Start] = 0f; _parent[r.Start] = -1;
            _bestNode = r.Start; _bestH = p.Heuristic(r.Start);
            Push(r.Start, _bestH);
        }

        void Finish(PlanStatus status)
        {
            PlanRequest r = _cur;
            _cur = null;
            if (r == null) return;
            r.Path.Clear(); r.Cost = 0f;
            if (status == PlanStatus.Complete || status == PlanStatus.Partial)
            {
                int n = _bestNode;
                // Only a node stamped by this search has valid g and parent values.
                if (n >= 0 && n < _stamp.Length && _stamp[n] == _gen)
                {
                    r.Cost = _g[n];
                    int guard = 0;
                    // Follows parent links back to the start's -1, with at most _g.Length steps.
                    while (n >= 0 && guard++ < _g.Length) { r.Path.Add(n); n = _parent[n]; }
                    r.Path.Reverse();
                }
                // A Complete or Partial result without a path is reported as Failed.
                if (r.Path.Count == 0) status = PlanStatus.Failed;
            }
            r.Status = status;
            // Counts every finished request, including failed and invalid ones.
            TotalPlans++;
        }

        void Push(int node, float key)
        {
            if (_hCount == _hNode.Length)
            {
                Array.Resize(ref _hNode, _hNode.Length * 2);
                Array.Resize(ref _hKey, _hKey.Length * 2);
            }
            int i = _hCount++;
            while (i > 0)
            {
                int parent = (i - 1) >> 1;
                // On equal keys the parent stays above the new entry.
                if (_hKey[parent] <= key) break;
                _hNode[i] = _hNode[parent]; _hKey[i] = _hKey[parent];
                i = parent;
            }
            _hNode[i] = node; _hKey[i] = key;
        }

        bool Pop(out int node, out float key)
        {
            if (_hCount == 0) { node = -1; key = 0f; return false; }
            node = _hNode[0]; key = _hKey[0];
            _hCount--;
            if (_hCount > 0)
            {
                // The last element fills the root gap and sifts down toward the smaller child.
                int lastNode = _hNode[_hCount]; float lastKey = _hKey[_hCount];
                int i = 0;
                for (;;)
                {
                    int c = 2 * i + 1;
                    if (c >= _hCount) break;
                    int smallest = c;
                    int r = c + 1;
                    if (r < _hCount && _hKey[r] < _hKey[c]) smallest = r;
                    if (_hKey[smallest] >= lastKey) break;
                    _hNode[i] = _hNode[smallest]; _hKey[i] = _hKey[smallest];
                    i = smallest;
                }
                _hNode[i] = lastNode; _hKey[i] = lastKey;
            }
            return true;
        }
    }

    public static class Planning
    {
        public static readonly Planner Main = new Planner();
        public static readonly Planner Sync = new Planner();

        public static bool Request(PlanRequest r)
        {
            if (r == null) return false;
            // Records the clock time and world version on the request before queueing it on Main.
            r.RequestedAt = GameClock.Now;
            r.WorldVersion = Registry.WorldVersion;
            return Main.Enqueue(r, C.PlannerQueueLimit.Value);
        }
    }
}
