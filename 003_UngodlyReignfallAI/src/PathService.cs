/*
 * Drives a unit's movement toward a goal and answers path-length queries on the Unity NavMesh.
 * MoveTo keeps per-agent progress in Registry's AgentState. Each call records the goal and
 * measures progress, then picks the point to steer to. The order it tries is a backed-off goal, a
 * side-step rescue, an asynchronous tile route, and finally a snapped reachable point. The agent
 * is steered with MoveNavAgent, and its path status decides whether the goal is marked exhausted.
 * PathDistance computes flat path lengths and memoizes them in a dictionary. Entries are keyed by
 * rounded endpoints and the agent's filter, and dropped when the world version changes or they
 * grow too old. A single NavMeshPath and corner buffer are reused across calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI {
    public static class PathService {
        /// <summary>
        /// One cached distance: the rounded endpoints and filter signature are stored so a key
        /// collision is detected by comparing them, Version ties it to Registry.WorldVersion, and
        /// Time to its age limit.
        /// </summary>
        private struct CacheEntry {
            public int Fx; public int Fy; public int Fz;
            public int Tx; public int Ty; public int Tz;
            public int Sig;
            public int Version;
            public float Value;
            public float Time;
        }

        private static NavMeshPath _path;
        /// <summary>
        /// Reused corner buffer for Length; paths with more corners fall back to an allocating
        /// read.
        /// </summary>
        private static readonly Vector3[] _corners = new Vector3[256];
        private static readonly Dictionary<long, CacheEntry> _cache = new Dictionary<long, CacheEntry>(4096);

        /// <summary>
        /// Created lazily on first use and then reused by both TrySnapReachable and PathDistance.
        /// </summary>
        private static NavMeshPath TmpPath {
            get {
                if (_path == null) {
                    _path = new NavMeshPath();
                }
                return _path;
            }
        }

        /// <summary>
        /// The returned bool becomes MoveToPosition's result. False is returned only for a
        /// non-finite goal, a goal in its back-off window, or a goal just marked exhausted. Held
        /// agents and missing components report true without moving.
        /// </summary>
        public static bool MoveTo(CharacterAI ai, Character ch, NavMeshAgent agent, Vector3 position, bool navPos) {
            Telemetry.MoveCalls++;
            if (ai == null || ch == null || agent == null) {
                return true;
            }
            AgentState st = Registry.Agent(ch);
            if (st.Held) {
                return true;
            }
            Vector3 sampled;
            // With navPos the goal is first pulled onto the mesh within 100 units; if no point is
            // found the raw position is kept.
            if (navPos && Sample(position, 100f, agent.areaMask, out sampled)) {
                position = sampled;
            }
            if (!MathX.Finite(position)) {
                return false;    // garbage data is dismissed, never chased
            }
            float now = GameClock.Now;
            Vector3 from = ch.myTransform.position;
            float flat = MathX.FlatDist(from, position);
            // A goal counts as new only when it moves more than 3 units (9 is 3 squared); smaller
            // shifts keep the progress window. That stops a drifting target from resetting stuck
            // detection.
            if (!st.HasGoal || MathX.FlatDistSqr(st.Goal, position) > 9f) {
                st.ClearGoal();
                st.HasGoal = true;
                st.GoalSince = now;
                st.ProgressAt = now;
                st.BestDist = flat;
            }
            st.Goal = position;
            // Progress counts only if the unit gets StuckMinProgress closer than its best so far.
            // Example: best 10, min 0.5, now 9.6: no progress is recorded.
            if (flat < st.BestDist - C.StuckMinProgress.Value) {
                st.BestDist = flat;
                st.ProgressAt = now;
            }
            if (!agent.enabled || !agent.isOnNavMesh) {
                // An agent that is disabled or off the mesh cannot be steered, so the unit is
                // asked to walk back onto it and the move counts as handled.
                NoTeleport.BeginWalkOut(ch, "off walk mesh", 0f);
                return true;
            }
            // Backed-off goals are not retried every tick.
            if (st.Exhausted) {
                // For 3 seconds after exhaustion the goal is refused, and HoldPosition also halts
                // the agent; afterwards failures reset and it is tried fresh.
                if (now - st.ExhaustedAt < 3f) {
                    if (C.Unreachable.Value == UnreachablePolicy.HoldPosition) {
                        ai.StopNavAgent();
                    }
                    return false;
                }
                st.Exhausted = false;
                st.FailCount = 0;
            }
            // Stuck recovery: scheduled bounded side-steps before anything else.
            if (st.Unsticking) {
                // A side-step lasts until it is reached (within 0.6) or its 1.5 s deadline, after
                // which the progress window restarts.
                if (now < st.UnstuckUntil && MathX.FlatDist(from, st.UnstuckPoint) > 0.6f) {
                    ai.MoveNavAgent(st.UnstuckPoint);
                    return true;
                }
                st.Unsticking = false;
                st.ProgressAt = now;
            }
            Vector3 nextCorner = position;
            // Asynchronous route planning.
            if (st.RouteReq != null && !st.RouteActive && st.RouteReq.Done) {
                AdoptRoute(st);
            }
            if (st.RouteActive) {
                // A route planned for a goal more than 6 units away (36 squared) from the current
                // one is discarded.
                if (MathX.FlatDistSqr(st.RouteGoal, position) > 36f) {
                    st.RouteActive = false;
                    st.Route.Clear();
                } else {
                    float reach = C.RouteWaypointReach.Value;
                    // Skips every waypoint already within reach, so a unit that overshoots does
                    // not turn back; when none remain the route is finished.
                    while (st.RouteIdx < st.Route.Count && MathX.FlatDist(from, st.Route[st.RouteIdx]) <= reach) {
                        st.RouteIdx++;
                    }
                    if (st.RouteIdx < st.Route.Count) {
                        nextCorner = st.Route[st.RouteIdx];
                    } else {
                        st.RouteActive = false;
                        st.Route.Clear();
                    }
                }
            }
            float arrival = C.ArrivalTolerance.Value;
            // Units within 0.75 beyond the arrival tolerance are treated as arrived and never
            // counted as stuck.
            bool chasing = flat > arrival + 0.75f;
            if (chasing && now - st.ProgressAt > C.StuckSeconds.Value &&
                !ch.status.isAttacking && ch.canMove) {
                st.ProgressAt = now;    // a window is examined once, not every frame
                // Side-steps are tried up to UnstuckAttempts times per goal; after that, under
                // TileRoute, a coarse route is requested instead.
                if (st.UnstuckCount < C.UnstuckAttempts.Value && StartUnstick(ch, agent, st, position, now)) {
                    Telemetry.StuckRescues++;
                    if (C.LogNavFailures.Value) {
                        Log.Info("Stuck rescue #" + st.UnstuckCount + " for " + Name(ch));
                    }
                    ai.MoveNavAgent(st.UnstuckPoint);
                    return true;
                }
                if (!st.RouteActive && st.RouteReq == null &&
                    C.Unreachable.Value == UnreachablePolicy.TileRoute) {
                    RequestRoute(ch, st, position);
                }
            }
            // The agent is always steered toward the next route waypoint or the goal itself; the
            // status checks below read the path it already has.
            ai.MoveNavAgent(nextCorner);
            if (agent.pathPending) {
                Telemetry.PathsPending++;
                return true;
            }
            NavMeshPathStatus status = agent.pathStatus;
            // A complete path clears the failure count.
            if (status == NavMeshPathStatus.PathComplete) {
                st.FailCount = 0;
                return true;
            }
            if (st.RouteActive) {
                return true;     // executing its own plan; old status is telemetry only
            }
            if (status == NavMeshPathStatus.PathPartial) {
                Telemetry.PartialPaths++;
            } else {
                Telemetry.InvalidPaths++;
            }
            st.FailCount++;
            // A partial corridor is not a destination: when the goal itself is
            // off-mesh, stop at the nearest reachable point instead of ramming it.
            Vector3 snapped;
            // Before any policy applies, a nearby reachable substitute for the goal is tried.
            if (TrySnapReachable(from, position, agent, out snapped)) {
                Telemetry.DestinationsSnapped++;
                ai.MoveNavAgent(snapped);
                return true;
            }
            switch (C.Unreachable.Value) {
                case UnreachablePolicy.TileRoute:
                case UnreachablePolicy.ClosestReachablePoint:
                    // Under TileRoute the unit keeps its current path while a route is being
                    // planned or followed, rather than being marked exhausted.
                    if (C.Unreachable.Value == UnreachablePolicy.TileRoute) {
                        if (st.RouteReq == null) {
                            RequestRoute(ch, st, position);
                        }
                        if (st.RouteReq != null && !st.RouteReq.Done) {
                            return true;     // planning in progress; advance next tick
                        }
                        if (st.RouteActive) {
                            return true;
                        }
                    }
                    // A partial path that still leads more than 0.25 past the arrival tolerance is
                    // followed, so the unit advances as far as the mesh allows.
                    if (status == NavMeshPathStatus.PathPartial && agent.hasPath &&
                        agent.remainingDistance > arrival + 0.25f) {
                        return true;
                    }
                    break;
            }
            // Reaching here starts the 3-second back-off checked near the top.
            st.Exhausted = true;
            st.ExhaustedAt = now;
            Telemetry.Unreachable++;
            if (C.LogNavFailures.Value) {
                Log.Info("Unreachable destination for " + Name(ch) + " at " + position.ToString("F1") + " (" + status + ")");
            }
            if (C.Unreachable.Value == UnreachablePolicy.HoldPosition) {
                ai.StopNavAgent();
            }
            return false;
        }

        private static string Name(Character c) {
            return c == null ? "?" : string.IsNullOrEmpty(c.characterName) ? c.name : c.characterName;
        }

        public static bool Sample(Vector3 p, float radius, int areaMask, out Vector3 result) {
            NavMeshHit hit;
            if (NavMesh.SamplePosition(p, out hit, radius, areaMask)) {
                result = hit.position;
                return true;
            }
            result = p;
            return false;
        }

        public static bool OnMesh(Vector3 p, float tolerance) {
            NavMeshHit hit;
            return NavMesh.SamplePosition(p, out hit, tolerance, -1);
        }

        // Widen the search radius for the nearest sampleable destination that
        // actually yields a complete path.
        private static bool TrySnapReachable(Vector3 from, Vector3 goal, NavMeshAgent agent, out Vector3 result) {
            // Radius grows 1.5, 3.75, 9.375, … by 2.5× and is capped at DestinationSnapRadius.
            // With a cap of 10 the tries are 1.5, 3.75, 9.375 and 10. A cap below 1.5 allows one
            // try. A sampled point is accepted only when a complete path reaches it from the unit.
            result = goal;
            float max = C.DestinationSnapRadius.Value;
            float r = 1.5f;
            NavMeshQueryFilter filter = new NavMeshQueryFilter {areaMask = agent.areaMask, agentTypeID = agent.agentTypeID};
            while (true) {
                NavMeshHit hit;
                if (NavMesh.SamplePosition(goal, out hit, r, agent.areaMask)) {
                    NavMeshPath path = TmpPath;
                    if (NavMesh.CalculatePath(from, hit.position, filter, path) &&
                        path.status == NavMeshPathStatus.PathComplete) {
                        result = hit.position;
                        return true;
                    }
                }
                if (r >= max) {
                    return false;
                }
                r = Mathf.Min(max, r * 2.5f);
            }
        }

        private static bool StartUnstick(Character ch, NavMeshAgent agent, AgentState st, Vector3 goal, float now) {
            Vector3 from = ch.myTransform.position;
            Vector3 fwd = MathX.FlatDir(from, goal);
            if (fwd == Vector3.zero) {
                fwd = ch.myTransform.forward;
            }
            // Perpendicular to the flat heading; UnstuckSide picks left or right and is flipped
            // after every attempt, successful or not.
            Vector3 side = new Vector3(fwd.z, 0f, -fwd.x) * st.UnstuckSide;
            float step = C.UnstuckStep.Value;
            // Attempt variety: sidestep, diagonal back/side, hard back, repeat with new side.
            Vector3 dir = (st.UnstuckCount % 3 == 2) ? (-fwd * 0.8f + side * 0.2f) : (side * 0.85f - fwd * 0.15f);
            for (int attempt = 0; attempt < 2; attempt++) {
                Vector3 cand = from + dir.normalized * step;
                NavMeshHit hit;
                // When the mesh edge blocks the step, the candidate is pulled back 0.2 from the
                // hit so it stays inside.
                if (NavMesh.Raycast(from, cand, out hit, agent.areaMask)) {
                    cand = hit.position - dir.normalized * 0.2f;
                }
                Vector3 sampled;
                // A candidate is taken only if it lands on the mesh more than 0.5 from the unit;
                // otherwise the direction is mirrored, nudged forward by 0.3 and retried once.
                if (Sample(cand, 1.0f, agent.areaMask, out sampled) && MathX.FlatDist(sampled, from) > 0.5f) {
                    st.UnstuckPoint = sampled;
                    st.Unsticking = true;
                    st.UnstuckUntil = now + 1.5f;
                    st.UnstuckCount++;
                    st.UnstuckSide = -st.UnstuckSide;
                    return true;
                }
                dir = new Vector3(-dir.x, 0f, -dir.z) + fwd * 0.3f;
            }
            // A failed attempt still uses up one of the allowed attempts.
            st.UnstuckCount++;
            st.UnstuckSide = -st.UnstuckSide;
            return false;
        }

        /// <summary>
        /// Requests are made only when the tile grid is ready and start and goal lie on different
        /// known tiles. RouteReq is set only if Planning accepts the request, so a refused request
        /// can be retried.
        /// </summary>
        private static void RequestRoute(Character ch, AgentState st, Vector3 goal) {
            if (!TileGrid.Ready) {
                return;
            }
            int s = TileGrid.IndexAt(ch.myTransform.position);
            int g = TileGrid.IndexAt(goal);
            if (s < 0 || g < 0 || s == g) {
                return;
            }
            WalkRouteProblem problem = new WalkRouteProblem {Goal = g, Start = s};
            PlanRequest req = new PlanRequest {Problem = problem, Start = s, Tag = st};
            if (Planning.Request(req)) {
                st.RouteReq = req;
                st.RouteGoal = goal;
                Telemetry.RoutesRequested++;
            }
        }

        private static void AdoptRoute(AgentState st) {
            PlanRequest req = st.RouteReq;
            st.RouteReq = null;
            // The request is cleared before checks, so a failed plan never blocks a new one.
            if (req == null || !req.Usable || st.Ch == null) {
                Telemetry.RoutesFailed++;
                return;
            }
            st.Route.Clear();
            int areaMask = st.Ch.navAgent != null ? st.Ch.navAgent.areaMask : -1;
            // Keep every other tile center as a corner the agent can pathfind
            // between; always keep the final one. Each point is re-sampled onto the
            // actual mesh because tile centers sit inside carved footprints.
            for (int i = 1; i < req.Path.Count; i++) {
                // Example: a 6-tile path keeps indices 1, 3, 5; a 5-tile path keeps 1, 3, 4. Index
                // 0 is the starting tile and is never kept.
                if ((i & 1) == 0 && i != req.Path.Count - 1) {
                    continue;
                }
                WorldMapTile t = TileGrid.Tile(req.Path[i]);
                if (t == null) {
                    continue;
                }
                Vector3 sampled;
                if (Sample(t.position, 2.5f, areaMask, out sampled)) {
                    st.Route.Add(sampled);
                }
            }
            // The exact goal is appended only for a complete plan; a partial one ends at its last
            // tile.
            if (req.Status == PlanStatus.Complete) {
                st.Route.Add(st.RouteGoal);
            }
            st.RouteIdx = 0;
            st.RouteActive = st.Route.Count > 0;
            if (st.RouteActive) {
                Telemetry.RoutesCompleted++;
            } else {
                Telemetry.RoutesFailed++;
            }
        }

        public static int CacheCount {
            get { return _cache.Count; }
        }

        public static void InvalidateCache() {
            _cache.Clear();
        }

        public static float PathDistance(Vector3 fromPos, Vector3 toPos, NavMeshAgent filterAgent) {
            // Without an agent the query uses all areas, default costs and signature 17.
            NavMeshQueryFilter filter = new NavMeshQueryFilter {areaMask = -1};
            int sig = 17;
            if (filterAgent != null) {
                filter.areaMask = filterAgent.areaMask;
                filter.agentTypeID = filterAgent.agentTypeID;
                float roadCost = filterAgent.GetAreaCost(0);
                // With bug fixes on, the action-area cost comes from the agent; otherwise it is
                // the filter's own default.
                float actionCost = C.Bugfix ? filterAgent.GetAreaCost(3) : filter.GetAreaCost(3);
                filter.SetAreaCost(0, roadCost);
                filter.SetAreaCost(3, actionCost);
                // Costs are folded in to hundredths, so agents with different types, masks or costs
                // never share an entry.
                sig = filterAgent.areaMask * 31 + Mathf.RoundToInt(roadCost * 100f) * 7 +
                      Mathf.RoundToInt(actionCost * 100f) + filterAgent.agentTypeID * 104729;
            }
            bool cache = C.Perf && C.PathCache.Value;
            long key = 0L;
            CacheEntry e = new CacheEntry();
            if (cache) {
                // Horizontal coordinates are bucketed by PathCacheCell (floored at 0.05), height
                // in 2-unit bands. Example: cell 2 gives inv 0.5, so x = 3.9 rounds to bucket 2.
                float inv = 1f / Mathf.Max(0.05f, C.PathCacheCell.Value);
                e.Fx = Mathf.RoundToInt(fromPos.x * inv);
                e.Fy = Mathf.RoundToInt(fromPos.y * 0.5f);
                e.Fz = Mathf.RoundToInt(fromPos.z * inv);
                e.Tx = Mathf.RoundToInt(toPos.x * inv);
                e.Ty = Mathf.RoundToInt(toPos.y * 0.5f);
                e.Tz = Mathf.RoundToInt(toPos.z * inv);
                e.Sig = sig;
                key = (long)e.Fx * 73856093L ^ (long)e.Fz * 19349663L ^ (long)e.Tx * 83492791L ^
                      (long)e.Tz * 2654435761L ^ (long)e.Fy * 40503L ^ (long)e.Ty * 9973L ^ sig * 1000003L;
                CacheEntry hit;
                // A hit requires equal buckets and signature, the current world version and an age
                // within PathCacheSeconds; the hashed key alone is not trusted.
                if (_cache.TryGetValue(key, out hit) && hit.Version == Registry.WorldVersion && hit.Fx == e.Fx &&
                    hit.Fz == e.Fz && hit.Tx == e.Tx && hit.Tz == e.Tz && hit.Fy == e.Fy && hit.Ty == e.Ty &&
                    hit.Sig == sig && GameClock.Now - hit.Time <= C.PathCacheSeconds.Value) {
                    Telemetry.PathCacheHits++;
                    return hit.Value;
                }
                Telemetry.PathCacheMisses++;
            }
            // -1 marks "no complete path" and is cached like any other distance.
            float result = -1f;
            NavMeshPath path = TmpPath;
            NavMesh.CalculatePath(fromPos, toPos, filter, path);
            if (path.status == NavMeshPathStatus.PathComplete) {
                result = Length(path);
            }
            if (cache) {
                // At the size limit the whole cache is emptied rather than evicting single
                // entries.
                if (_cache.Count >= C.PathCacheMaxEntries.Value) {
                    _cache.Clear();
                }
                e.Value = result;
                e.Time = GameClock.Now;
                e.Version = Registry.WorldVersion;
                _cache[key] = e;
            }
            return result;
        }

        private static float Length(NavMeshPath path) {
            int n = path.GetCornersNonAlloc(_corners);
            Vector3[] corners = _corners;
            // A full buffer may mean the corners were cut short, so the allocating corners array
            // is read instead.
            if (n >= _corners.Length) {
                corners = path.corners;
                n = corners.Length;
            }
            float total = 0f;
            // Lengths sum horizontal distances between corners and ignore climbs.
            for (int i = 1; i < n; i++) {
                total += MathX.FlatDist(corners[i - 1], corners[i]);
            }
            return total;
        }
    }
}
