/*
 * Chooses the building an invader squad should attack and the tile it should attack from.
 * GetInvaderAttackBuilding first calls Plan, which walks a route produced by Route. If that fails,
 * it calls the game's own Squad.GetInvaderAttackBuilding through StockAttackBuilding, and after
 * that it can try edge recovery. Route feeds a BreachRouteProblem to Planning.Sync.Solve. The
 * problem carries tower coverage counts from EnsureDanger and the wall tiles other squads are
 * already attacking from RefreshShared, and results are cached per tile pair. The static problem,
 * request and _route list are reused by every Route call. CheckInvaderAttackTower picks the tower
 * with the shortest path and then reruns the picker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MapNavKit;
using UnityEngine;

namespace UngodlyReignfallAI {
    // Breach-target selection for invader squads over a planned route, with the stock picker as fallback.
    public static class Siege {
        /// <summary>
        /// True only when the master switch and EnableSiegeAI are on and the Breach setting selects
        /// the Goap planner.
        /// </summary>
        public static bool HandlesRouting { get { return C.On && C.EnableSiegeAI.Value && C.Breach.Value == BreachPlanner.Goap; } }

        public static bool HandlesTowerPick { get { return C.On && C.EnableSiegeAI.Value && C.TowerPick.Value == TowerSelection.Nearest; } }

        // Plan over the breach route first; fall back to the stock picker, then to edge recovery.
        public static Building GetInvaderAttackBuilding(Squad sq, out WorldMapTile attackTile) {
            Building found = Plan(sq, out attackTile);
            if (found != null) return found;
            WorldMapTile fallbackTile; Building fallback = StockAttackBuilding(sq, out fallbackTile);
            // The stock answer counts as progress if it names a building, or if it names a tile
            // other than the squad's own. A null building on the squad's own tile, or with no
            // tile, falls through.
            if (fallback != null || (fallbackTile != null && fallbackTile != sq.tile)) { Telemetry.ObjectiveFallbacks++; attackTile = fallbackTile; return fallback; }
            if (C.EdgeRecovery.Value) {
                // The target tower takes priority over the invasion goal, matching the choice Plan
                // makes.
                Building goal = sq.targetTower != null ? sq.targetTower : sq.invaderAttackGoal;
                WorldMapTile route = NearestMarchableTile(sq, goal);
                // Recovery returns the goal building itself and sets the attack tile to the
                // nearest marchable tile, so the squad first steps off a tile it cannot route
                // from.
                if (route != null && goal != null) {
                    Telemetry.EdgeRecoveries++;
                    attackTile = route;
                    if (C.LogNavFailures.Value) Log.Info("Edge recovery: " + sq.name + " cannot route from its spawn tile; marching to the nearest tile it can move from.");
                    return goal;
                }
            }
            // Here found is null. attackTile keeps what Plan left, which is null or the squad's
            // own tile.
            return found;
        }

        /// <summary>
        /// True only while the stock picker runs inside StockAttackBuilding. The finally block
        /// clears it even if that call throws.
        /// </summary>
        private static bool _bypass; public static bool Bypass { get { return _bypass; } }
        /// <summary>
        /// A custom delegate is needed because Func cannot declare an out parameter.
        /// </summary>
        private delegate Building AttackBuildingFn(Squad sq, out WorldMapTile tile);
        static AttackBuildingFn _stockAttack;

        // When routed approach finds no tower/building but the squad's own tile cannot be
        // routed from, retarget onto the nearest tile that can be.
        static WorldMapTile NearestMarchableTile(Squad sq, Building goal) {
            WorldMapTile t0 = sq.tile; if (t0 == null) return null;
            Vector3 p0 = goal != null && goal.centerTile != null ? goal.centerTile.position : sq.transform.position;
            int rad = C.EdgeRecoveryRadius.Value;
            for (int ring = 1; ring <= rad; ring++) {
                WorldMapTile best = null; float bestD = float.MaxValue;
                for (int dq = -ring; dq <= ring; dq++)
                    for (int dr = -ring; dr <= ring; dr++) {
                        // Keeps only the cells on the ring's border. For ring 1 that is the 8
                        // cells around the centre of the 3×3 block.
                        if (Mathf.Max(Mathf.Abs(dq), Mathf.Abs(dr)) != ring) continue;
                        int ni = TileGrid.IndexOf(t0.q + dq, t0.r + dr); if (ni < 0) continue;
                        WorldMapTile c = TileGrid.Tile(ni);
                        if (c == null || c == t0 || c.hasCliff || c.isWater) continue;
                        float d = MathX.FlatDist(c.position, p0);
                        if (d < bestD) { bestD = d; best = c; }
                    }
                if (best != null) return best;
            }
            return null;
        }

        // Objective acquisition along the planned breach route.
        static Building Plan(Squad sq, out WorldMapTile attackTile) {
            attackTile = null; WorldMapTile from = sq.tile; if (from == null || sq.invaderAttackGoal == null || sq.invaderAttackGoal.centerTile == null) return null;
            // invaderAttackGoal must exist for the check above, yet the target tower, when set,
            // becomes the destination.
            Building goalBld = sq.invaderAttackGoal; if (sq.targetTower != null) goalBld = sq.targetTower;
            List<WorldMapTile> finalPath = Route(from, goalBld.centerTile);
            // Route can return an empty list, so the squad's own tile is put first to make the
            // walk always start there.
            if (!finalPath.Contains(from)) finalPath.Insert(0, from);
            bool hadApproach = HasPathToBuilding.Invoke(sq, goalBld, false);

            if (finalPath.Count > 0) {
                // Each tile becomes attackTile only after its building has been checked. A
                // building returned at step i therefore comes with the tile before it as the
                // attack tile, and at step 0 the tile itself.
                for (int i = 0; i < finalPath.Count; i++) {
                    WorldMapTile t = finalPath[i];
                    if (!t) continue;
                    if (i == 0) attackTile = t;
                    if (t.building != null && IsValidInvaderAttackBuilding(sq, t.building)) {
                        if (!HasPathToBuilding(sq, t.building, false)) continue;
                        // Skips a wall under the squad when the goal is already reachable and that
                        // wall is not the goal.
                        if (t.building.isWall && t == sq.tile && hadApproach && goalBld != t.building) continue;
                        // With a path to the target tower, only the goal building is accepted.
                        // Otherwise any valid building is returned, unless a target tower is the
                        // goal and the building is neither wall nor tower.
                        if (sq.hasPathToTargetTower) { if (t.building == goalBld) return t.building; }
                        else if (sq.targetTower == null || goalBld != sq.targetTower || t.building.isWall || t.building.isTower) return t.building;
                    }
                    attackTile = t;
                }
            }
            // No building qualified, but the route moved past the start. The goal is returned as a
            // partial objective, and the last route tile is the attack tile.
            if (attackTile != null && attackTile != from && goalBld != null) {
                Telemetry.PartialObjectives++;
                return goalBld;
            }
            return null;
        }

        // Breach route between two tiles, briefly cached per tile pair and world version.
        static List<WorldMapTile> Route(WorldMapTile from, WorldMapTile to) {
            // The same list instance is returned on every call, so a caller's previous route is
            // overwritten.
            _route.Clear();
            int start = NodeIndex(from);
            int goal = NodeIndex(to);
            if (start < 0 || goal < 0) return _route;
            float cacheSeconds = C.PlanCacheSeconds.Value;
            // Start goes in the high 32 bits and goal in the low 32. The uint cast stops a sign
            // extension from spilling into the high half. For example, start 3 and goal 7 gives (3
            // << 32) | 7.
            long key = (long)start << 32 | (uint)goal;
            CachedRoute cached;
            // A cache hit needs caching on, an unchanged WorldVersion, and an age of at most
            // PlanCacheSeconds.
            if (cacheSeconds > 0f && _routeCache.TryGetValue(key, out cached) && cached.Version == Registry.WorldVersion && GameClock.Now - cached.At <= cacheSeconds) {
                for (int i = 0; i < cached.Tiles.Length; i++) {
                    WorldMapTile tile = TileGrid.Tile(cached.Tiles[i]);
                    if (tile != null) _route.Add(tile);
                }
                return _route;
            }
            EnsureDanger();
            RefreshShared();
            _problem.Goal = goal;
            _problem.WallCost = C.WallCost.Value;
            _problem.GateCost = C.GateCost.Value;
            _problem.TowerDanger = C.TowerAvoidance.Value;
            _problem.DangerByTile = _danger;
            _problem.Concentrate = C.ConcentrateBreaches.Value;
            _problem.SharedBreaches = _shared;
            _req.Problem = _problem;
            _req.Start = start;
            // Solves synchronously, with PlannerMaxNodes as the node limit given to the solver. A
            // Partial status is counted separately.
            Planning.Sync.Solve(_req, C.PlannerMaxNodes.Value);
            Telemetry.BreachPlans++;
            if (_req.Status == PlanStatus.Partial) Telemetry.PartialPlans++;
            // An unusable plan leaves _route empty, so Plan walks only the squad's own tile.
            if (_req.Usable) {
                for (int i = 0; i < _req.Path.Count; i++) {
                    WorldMapTile tile = TileGrid.Tile(_req.Path[i]);
                    if (tile != null) _route.Add(tile);
                }
            }
            if (cacheSeconds > 0f) {
                // Past 256 entries the whole cache is dropped instead of evicting single entries.
                if (_routeCache.Count > 256) _routeCache.Clear();
                _routeCache[key] = new CachedRoute { Tiles = _req.Path.ToArray(), At = GameClock.Now, Version = Registry.WorldVersion };
            }
            return _route;
        }

        // Per-tile count of live towers whose range covers the tile, refreshed on world change or every 5 s.
        static void EnsureDanger() {
            int count = TileGrid.Count;
            // A grid size change reallocates the array and resets the version, forcing a rebuild
            // below.
            if (_danger.Length != count) { _danger = new float[count]; _dangerVersion = -1; }
            // Reuses the counts while the world version is unchanged and they are less than 5
            // seconds old.
            if (_dangerVersion == Registry.WorldVersion && GameClock.Now - _dangerAt < 5f) return;
            _dangerVersion = Registry.WorldVersion;
            _dangerAt = GameClock.Now;
            Array.Clear(_danger, 0, _danger.Length);
            EntityManager em = EntityManager.instance;
            WorldMapNav nav = TileGrid.Nav;
            if (em == null || nav == null) return;
            List<Building> towers = em.GetAllTowers();
            // Node size has a floor of 0.1 so that dividing by it cannot give a huge step count.
            float nodeSize = Mathf.Max(0.1f, nav.nodeSize);
            for (int i = 0; i < towers.Count; i++) {
                BuildingTower tower = towers[i] as BuildingTower;
                if (tower == null || tower.turret == null || tower.centerTile == null || tower.status.isDestroyed) continue;
                float range = tower.turret.range.y;
                // Converts range to grid steps to bound the scan box. With range 12 and node size
                // 4, reach is 3, so a 7×7 box is tested by flat distance. Overlapping towers each
                // add 1 to a tile.
                int reach = Mathf.CeilToInt(range / nodeSize);
                Vector3 center = tower.centerPosition;
                WorldMapTile centerTile = tower.centerTile;
                for (int dq = -reach; dq <= reach; dq++)
                    for (int dr = -reach; dr <= reach; dr++) {
                        int ni = TileGrid.IndexOf(centerTile.q + dq, centerTile.r + dr); if (ni < 0) continue;
                        WorldMapTile c = TileGrid.Tile(ni);
                        if (c != null && MathX.FlatDist(c.position, center) <= range) _danger[ni]++;
                    }
            }
        }

        // Wall tiles other invader squads are already attacking.
        static void RefreshShared() {
            _shared.Clear();
            foreach (SquadState state in Registry.Squads) {
                Squad other = state.Sq;
                if (other == null || !other.isInvader) continue;
                Building target = other.invaderAttackBuilding;
                // Only wall targets count, and every tile the wall occupies is added.
                if (target == null || !target.isWall || target.occupyingTiles == null) continue;
                for (int i = 0; i < target.occupyingTiles.Count; i++) {
                    WorldMapTile tile = target.occupyingTiles[i];
                    if (tile == null) continue;
                    int ni = TileGrid.IndexOf(tile.q, tile.r);
                    if (ni >= 0) _shared.Add(ni);
                }
            }
        }

        /// <summary>
        /// Runs only when the squad has no target tower. It keeps towers whose turret range covers
        /// the squad and measures each path in tiles using the squad's own node-cost callback. It
        /// keeps paths of 1 to 15 tiles and targets the shortest. It then recomputes the attack
        /// building and tile with whichever picker is active and clears targetBuilding.
        /// </summary>
        public static void CheckInvaderAttackTower(Squad sq) {
            WorldMapTile tile = sq.tile;
            if (sq.targetTower != null || tile == null) return;
            List<Building> allTowers = EntityManager.instance.GetAllTowers();
            List<BuildingTower> list = new List<BuildingTower>();
            foreach (Building building in allTowers) {
                BuildingTower comp = building.GetComponent<BuildingTower>();
                if (comp != null) list.Add(comp);
            }
            Vector3 position = sq.transform.position;
            list.RemoveAll(delegate (BuildingTower o) {
                return o == null || o.centerTile == null || o.turret == null || MathX.FlatDist(position, o.transform.position) > o.turret.range.y;
            });
            // Binds the private InvaderAttackBuildingCallback to this squad instance, so path
            // costs follow the squad's own rules.
            MapNavBase.NodeCostCallback cb = (MapNavBase.NodeCostCallback)Delegate.CreateDelegate(
                typeof(MapNavBase.NodeCostCallback), sq, CallbackMI);
            foreach (BuildingTower bt in list)
                bt.weight = WorldMapManager.instance.mapNav.Path<WorldMapTile>(tile, bt.centerTile, cb).Count;
            // A weight of 0 is an empty path, meaning no route. A weight above 15 is treated as
            // too far.
            list.RemoveAll(o => o.weight <= 0f || o.weight > 15f);
            if (list.Count > 0) {
                list = list.OrderBy(o => o.weight).ToList<BuildingTower>();
                sq.targetTower = list[0];
                WorldMapTile wp;
                sq.invaderAttackBuilding = HandlesRouting ? GetInvaderAttackBuilding(sq, out wp) : StockAttackBuilding(sq, out wp);
                sq.invaderAttackTile = wp;
                sq.targetBuilding = null;
            }
        }

        /// <summary>
        /// Uses the tile's cached idx when it is in range; otherwise it looks the tile up by q/r.
        /// It returns a negative value for null or off-grid tiles.
        /// </summary>
        static int NodeIndex(WorldMapTile t) {
            if (t == null) return -1;
            int i = t.idx;
            if (i >= 0 && i < TileGrid.Count) return i;
            return TileGrid.IndexOf(t.q, t.r);
        }

        static Building StockAttackBuilding(Squad sq, out WorldMapTile tile) {
            // An open-instance delegate is built once, taking the squad as its first argument, so
            // later calls skip reflection.
            if (_stockAttack == null) _stockAttack = (AttackBuildingFn)Delegate.CreateDelegate(typeof(AttackBuildingFn), AccessTools.Method(typeof(Squad), "GetInvaderAttackBuilding"));
            _bypass = true;
            try { return _stockAttack(sq, out tile); } finally { _bypass = false; }
        }

        /// <summary>
        /// Keeps non-trap buildings within range plus 10 of their centre. Walls are kept only if
        /// they are the base WALL type. Line of sight can be required. With a leader, a building is
        /// also dropped when there is no path to its attack position, which GetPathDistance signals
        /// with -1. The result is sorted by flat distance.
        /// </summary>
        public static List<Building> GetBuildingsInRange(Squad sq, float range, bool needLineOfSight) {
            Vector3 position = sq.transform.position;
            List<Building> list = new List<Building>(); list.AddRange(EntityManager.instance.allBuildings);
            list.RemoveAll(delegate (Building o) {
                return o == null || o.isTrap || MathX.FlatDist(position, o.centerPosition) > range + 10f;
            });
            list.RemoveAll(delegate (Building o) {
                return o.isWall && o.typeReference != BuildingType.WALL;
            });
            if (needLineOfSight) list.RemoveAll(delegate (Building o) { return !HasLineOfSight.Invoke(sq, o.centerPosition); });
            if (sq.leader != null) {
                Character leader = sq.leader;
                list.RemoveAll(delegate (Building o) {
                    return CharacterAI.GetPathDistance(position, leader.charAI.GetBuildingAttackPosition(o), null) == -1f;
                });
            }
            return list.OrderBy(o => MathX.FlatDist(position, o.centerPosition)).ToList();
        }

        /// <summary>
        /// Open delegates to private Squad methods are resolved once, when the type initializes.
        /// </summary>
        private static readonly Func<Squad, Building, bool> IsValidInvaderAttackBuilding =
            AccessTools.MethodDelegate<Func<Squad, Building, bool>>(AccessTools.Method(typeof(Squad), "IsValidInvaderAttackBuilding"));

        private static readonly Func<Squad, Building, bool, bool> HasPathToBuilding =
            AccessTools.MethodDelegate<Func<Squad, Building, bool, bool>>(AccessTools.Method(typeof(Squad), "HasPathToBuilding"));

        private static readonly Func<Squad, Vector3, bool> HasLineOfSight =
            AccessTools.MethodDelegate<Func<Squad, Vector3, bool>>(AccessTools.Method(typeof(Squad), "HasLineOfSight"));

        static readonly MethodInfo CallbackMI = AccessTools.Method(typeof(Squad), "InvaderAttackBuildingCallback");

        /// <summary>
        /// The one problem and request object that every Route call refills.
        /// </summary>
        static readonly BreachRouteProblem _problem = new BreachRouteProblem();
        static readonly PlanRequest _req = new PlanRequest();
        static readonly List<WorldMapTile> _route = new List<WorldMapTile>(256);
        static readonly HashSet<int> _shared = new HashSet<int>();
        static readonly Dictionary<long, CachedRoute> _routeCache = new Dictionary<long, CachedRoute>(64);
        /// <summary>
        /// Holds tower coverage counts indexed by tile index. Its length follows TileGrid.Count.
        /// </summary>
        static float[] _danger = new float[0];
        static int _dangerVersion = -1;
        /// <summary>
        /// These starting values guarantee that the first EnsureDanger call rebuilds.
        /// </summary>
        static float _dangerAt = -999f;

        /// <summary>
        /// Stores tile indices instead of tile objects; they are resolved back through TileGrid on
        /// a cache hit.
        /// </summary>
        private sealed class CachedRoute {
            public int[] Tiles;
            public float At;
            public int Version;
        }
    }
}
