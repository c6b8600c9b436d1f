/*
 * Spawns each invasion wave: SpawnWave picks a number of border tiles as fronts and gives each
 * front an attack building. It then shuffles the invasion force, deploys squads up to the active
 * cap and moves the rest into the reinforcement list. Deployment runs as a MEC coroutine on
 * GameClock.WorkSegment when staggered spawning is on, and otherwise runs to completion inside the
 * call. Afterwards a second coroutine keeps calling PumpOnce, which spawns random reserves while
 * live invaders stay below a fraction of the cap. ActiveFronts and _frontGoals are parallel by
 * index and shared by deployment and reinforcement, and _placedThisWave passes every position used
 * this wave to SpawnGeometry.Resolve.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace TorreNex
{
    // =====================================================================================================
    // WaveEngine - chooses the wave fronts and goals, deploys the squads and feeds the reinforcements
    // =====================================================================================================
    public static class WaveEngine
    {
        /// <summary>
        /// Handles of the deploy and reinforcement coroutines; SpawnInProgress and
        /// ReinforcementPumpRunning query them through Timing.IsRunning.
        /// </summary>
        private static CoroutineHandle _spawnHandle;
        private static CoroutineHandle _reinforceHandle;
        /// <summary>
        /// Counts minimap pings this wave so Ping can stop at MinimapPingLimit; SpawnWave and
        /// ResetState reset it.
        /// </summary>
        private static int _pingsThisWave;
        /// <summary>
        /// GameClock.SegmentNow captured when SpawnWave starts; SecondsSinceWaveStart measures from
        /// it.
        /// </summary>
        private static float _waveStartClock;

        /// <summary>
        /// Diagnostics of the latest wave. LastPlacementAttempts is reset only by SpawnWave, so
        /// reinforcement spawns keep adding to it, while LastWaveSkipped counts only squads skipped
        /// during deployment.
        /// </summary>
        public static int LastWaveSpawned;
        public static int LastWaveQueued;
        public static int LastWaveSkipped;
        public static int LastPlacementAttempts;
        public static float LastSpawnDurationSeconds;

        /// <summary>
        /// Coroutine tags, so StopAll and SpawnWave can kill routines by tag rather than by a
        /// possibly stale handle.
        /// </summary>
        private const string TagSpawn = "usws-spawn";
        private const string TagReinforce = "usws-reinforce";

        /// <summary>
        /// Fronts of the current wave; entry i matches _frontGoals[i] and the i-th squad group in
        /// DeployRoutine.
        /// </summary>
        public static readonly List<WorldMapTile> ActiveFronts = new List<WorldMapTile>();
        private static readonly List<Building> _frontGoals = new List<Building>();
        /// <summary>
        /// Positions of squads created since the last SpawnWave, reinforcements included; handed to
        /// SpawnGeometry.Resolve for each new placement.
        /// </summary>
        private static readonly List<Vector3> _placedThisWave = new List<Vector3>();

        public static bool SpawnInProgress { get { return Timing.IsRunning(_spawnHandle); } }
        public static bool ReinforcementPumpRunning { get { return Timing.IsRunning(_reinforceHandle); } }

        public static float SecondsSinceWaveStart
        {
            get
            {
                var invasion = InvasionManager.instance;
                // Reads 0 when there is no InvasionManager or no attack in progress.
                if (invasion == null || !invasion.attackInProgress) return 0f;
                // The Max keeps the result at 0 if the clock reads earlier than the stored start.
                return Mathf.Max(0f, GameClock.SegmentNow - _waveStartClock);
            }
        }

        public static void StopAll()
        {
            // Exceptions from the timing system are logged and not rethrown.
            try
            {
                Timing.KillCoroutines(TagSpawn);
                Timing.KillCoroutines(TagReinforce);
            }
            catch (System.Exception ex) { Log.Ex("WaveEngine.StopAll", ex); }
        }

        public static void ResetState()
        {
            // Coroutines stop before the lists are cleared so a running deploy or pump does not
            // read the emptied front and goal lists.
            StopAll();
            ActiveFronts.Clear();
            _frontGoals.Clear();
            _placedThisWave.Clear();
            _pingsThisWave = 0;
            LastWaveSpawned = LastWaveQueued = LastWaveSkipped = 0;
            LastPlacementAttempts = 0;
            LastSpawnDurationSeconds = 0f;
        }

        // ----- Wave deployment -----

        public static bool SpawnWave(InvasionManager im)
        {
            // Missing managers or border tiles return false before any state changes; later false
            // returns can leave ActiveFronts and _frontGoals filled.
            if (im == null) return false;
            var wmm = WorldMapManager.instance;
            var entities = EntityManager.instance;
            if (wmm == null || entities == null || wmm.entranceData == null) return false;

            List<WorldMapTile> border = wmm.entranceData.borderTiles;
            if (border == null || border.Count == 0) return false;

            // Per-wave counters reset here; LastWaveSpawned is zeroed later, once the force has
            // been split.
            _placedThisWave.Clear();
            _pingsThisWave = 0;
            _waveStartClock = GameClock.SegmentNow;
            LastPlacementAttempts = 0;
            LastWaveSkipped = 0;

            // Fronts must exist before AssignGoals, which writes one goal per active front.
            int frontCount = ResolveFrontCount(im.currentWave);
            ChooseFronts(border, frontCount);
            if (ActiveFronts.Count == 0) return false;
            AssignGoals();

            List<Squad> force = im.invasionForce;
            if (force == null) return false;

            var deploy = new List<Squad>();
            // Shuffling im.invasionForce itself randomises which squads fall past the cap into the
            // reserve; the list is cleared afterwards.
            ShuffleInPlace(force);
            int cap = ActiveSquadCap(im);
            int taken = 0;
            for (int i = 0; i < force.Count; i++)
            {
                Squad squad = force[i];
                if (squad == null) continue;

                // Bosses may ignore the active cap so they are never parked in the reserve.
                bool exempt = squad.tier == SquadTier.Boss
                              && (!C.MasterEnable.Value || !C.EnableBossRules.Value || C.BossExemptFromCap.Value);
                // Example: with cap 10 and 14 non-boss squads, the first 10 after shuffling deploy
                // and 4 go to the reserve. Exempt bosses still raise taken, so they can push later
                // squads into the reserve.
                if (taken >= cap && !exempt) im.invasionReinforcements.Add(squad);
                else { deploy.Add(squad); taken++; }
            }
            // Emptying the force leaves every squad either in deploy or in invasionReinforcements.
            force.Clear();

            // Counts the whole reinforcement list, including squads that were already in it before
            // this wave.
            LastWaveQueued = im.invasionReinforcements.Count;
            LastWaveSpawned = 0;

            // Staggering also needs MecEnabled; otherwise the same routine runs inline below.
            bool staggered = C.MasterEnable.Value && C.StaggeredSpawning.Value && C.MecEnabled.Value;
            if (staggered)
            {
                // Any earlier deploy is killed so two routines never write the same counters.
                Timing.KillCoroutines(TagSpawn);
                _spawnHandle = Timing.RunCoroutine(DeployRoutine(im, deploy), GameClock.WorkSegment, TagSpawn);
            }
            else
            {
                // Stepping the iterator by hand ignores the yielded waits, so every squad is
                // created within this call; the guard stops after 100000 steps.
                IEnumerator<float> routine = DeployRoutine(im, deploy);
                int guard = 0;
                while (routine.MoveNext() && guard++ < 100000) { }
            }

            // The director note and the pump start at once, even while a staggered deploy is still
            // running.
            AdaptiveDirector.NoteWaveStart();
            StartReinforcementPump();
            return true;
        }

        /// <summary>
        /// Deals the squads into one group per front, then creates them front by front, yielding a
        /// frame when the per-frame count or time budget is reached and otherwise waiting
        /// MinGapBetweenSquads.
        /// </summary>
        private static IEnumerator<float> DeployRoutine(InvasionManager im, List<Squad> deploy)
        {
            // Measures real time spent creating squads in the current frame, for the FrameBudgetMs
            // check.
            var sw = new System.Diagnostics.Stopwatch();
            float startedAt = GameClock.SegmentNow;
            int frontN = ActiveFronts.Count;
            if (frontN <= 0) yield break;

            var byFront = new List<List<Squad>>(frontN);
            for (int i = 0; i < frontN; i++) byFront.Add(new List<Squad>());

            // Bosses are dealt round-robin so two of them never share a front by chance.
            int cursor = Random.Range(0, frontN);
            for (int i = 0; i < deploy.Count; i++)
            {
                Squad squad = deploy[i];
                if (squad == null) continue;
                if (squad.tier == SquadTier.Boss)
                {
                    // Example: with 3 fronts and the cursor starting at 2, bosses go to fronts 2,
                    // 0, 1, 2, so two bosses share a front only when there are more bosses than
                    // fronts.
                    byFront[cursor % frontN].Add(squad);
                    cursor++;
                }
            }
            for (int i = 0; i < deploy.Count; i++)
            {
                Squad squad = deploy[i];
                if (squad == null || squad.tier == SquadTier.Boss) continue;
                // Other squads pick a front independently at random, so group sizes vary and a
                // front can get none.
                byFront[Random.Range(0, frontN)].Add(squad);
            }

            bool pacing = C.MasterEnable.Value && C.EnablePacing.Value;
            // Without pacing, fixed defaults apply: the first front attacks after 5 to 10 seconds
            // and each later front 30 to 60 seconds after the one before.
            float firstMin = pacing ? C.StaggerFirstMin.Value : 5f;
            float firstMax = pacing ? C.StaggerFirstMax.Value : 10f;
            float groupMin = pacing ? C.StaggerGroupMin.Value : 30f;
            float groupMax = pacing ? C.StaggerGroupMax.Value : 60f;
            float shrink = 1f;
            if (pacing)
            {
                // shrink shortens the delays in later waves: with StaggerWaveScale 0.1 at wave 4,
                // shrink = 1 - 0.3 = 0.7; it never falls below 0.05.
                shrink = 1f - Mathf.Clamp01(C.StaggerWaveScale.Value * Mathf.Max(0, im.currentWave - 1));
                shrink = Mathf.Clamp(shrink, 0.05f, 1f);
            }

            // All squads of one front share this attack delay, which grows per front so the fronts
            // attack in sequence.
            float attackDelay = Cfg.RandomRangeSafe(firstMin, firstMax) * shrink;
            // perFrame is at least 1; a budget of 0 ms turns the time check off.
            int perFrame = Mathf.Max(1, C.SquadsPerFrame.Value);
            float budgetMs = Mathf.Max(0f, C.FrameBudgetMs.Value);
            float minGap = Mathf.Max(0f, C.MinGapBetweenSquads.Value);
            int madeThisFrame = 0;

            sw.Start();
            for (int f = 0; f < frontN; f++)
            {
                List<Squad> group = byFront[f];
                if (group.Count == 0) continue;

                WorldMapTile front = ActiveFronts[f];
                // A front with no matching goal entry passes a null goal.
                Building goal = f < _frontGoals.Count ? _frontGoals[f] : null;
                for (int i = 0; i < group.Count; i++)
                {
                    Squad prefab = group[i];
                    if (prefab == null) continue;

                    // The index within the group and the group size go to SpawnGeometry.Resolve
                    // for placing the squad.
                    Squad spawned = CreateSquad(prefab, front, i, group.Count, goal, attackDelay);
                    if (spawned == null) { LastWaveSkipped++; continue; }

                    LastWaveSpawned++;
                    madeThisFrame++;
                    // Example: with perFrame 3 the third squad ends the frame; with a 2 ms budget,
                    // a squad finishing at 2.4 ms also ends it.
                    bool frameFull = madeThisFrame >= perFrame || (budgetMs > 0f && sw.Elapsed.TotalMilliseconds >= budgetMs);
                    if (frameFull)
                    {
                        madeThisFrame = 0;
                        // The stopwatch restarts so the budget measures only the next frame's
                        // work.
                        sw.Reset();
                        // In MEC, negative infinity resumes the routine on the next frame of its
                        // segment.
                        yield return float.NegativeInfinity;
                        sw.Start();
                    }
                    else if (minGap > 0f)
                    {
                        // The gap applies only when the frame is not full; a full frame's yield
                        // takes its place.
                        yield return Timing.WaitForSeconds(minGap);
                    }
                }
                // Empty groups were skipped above, so only fronts that received squads push back
                // the later fronts' delay.
                attackDelay += Cfg.RandomRangeSafe(groupMin, groupMax) * shrink;
            }
            sw.Stop();

            // Game time between start and finish, including every wait and frame yield.
            LastSpawnDurationSeconds = GameClock.SegmentNow - startedAt;
            if (C.DiagLogComposition.Value)
                Log.Info("Wave " + im.currentWave + " deployed: " + LastWaveSpawned + " squad(s) across " + frontN
                         + " front(s), " + LastWaveQueued + " held as reinforcements"
                         + (LastWaveSkipped > 0 ? ", " + LastWaveSkipped + " skipped (no valid position)" : string.Empty)
                         + ", took " + LastSpawnDurationSeconds.ToString("0.00") + "s of game time.");
        }

        /// <summary>
        /// Resolves a position, instantiates the prefab there, marks it as an enemy invader with
        /// the given goal and delay, registers it and records its position; returns null when any
        /// of this fails.
        /// </summary>
        private static Squad CreateSquad(Squad prefab, WorldMapTile front, int index, int total, Building goal, float attackDelay)
        {
            if (prefab == null || front == null) return null;

            int attempts;
            SpawnGeometry.Reject lastReject;
            Vector3 pos = SpawnGeometry.Resolve(front, index, total, _placedThisWave, out attempts, out lastReject);
            LastPlacementAttempts += attempts;
            // Vector3.zero is taken as the "no position found" result of Resolve.
            if (pos == Vector3.zero)
            {
                if (C.DiagLogSpawns.Value)
                    Log.Verbose("Skipped " + prefab.squadID + ": no valid position after " + attempts
                                + " attempt(s), last rejection = " + lastReject + ".");
                return null;
            }

            Squad squad;
            try { squad = Object.Instantiate(prefab, pos, Quaternion.identity); }
            catch (System.Exception ex) { Log.Ex("WaveEngine.CreateSquad/Instantiate", ex); return null; }
            if (squad == null) return null;

            // Facing the town is on unless placement is enabled and FaceTownOnSpawn is off; the
            // target keeps the squad's own height so only its yaw turns.
            if (!C.MasterEnable.Value || !C.EnablePlacement.Value || C.FaceTownOnSpawn.Value)
            {
                Vector3 town = SpawnGeometry.TownCentre();
                squad.transform.LookAt(new Vector3(town.x, squad.transform.position.y, town.z));
            }

            squad.isInvader = true;
            squad.team = Team.Enemy;
            var entities = EntityManager.instance;
            // The Contains check keeps a squad from being registered twice.
            if (entities != null && entities.allSquads != null && !entities.allSquads.Contains(squad))
                entities.allSquads.Add(squad);

            squad.invaderAttackGoal = goal;
            squad.invaderAttackDelay = attackDelay;
            // Only successful spawns are recorded, so later Resolve calls see only real occupants.
            _placedThisWave.Add(pos);

            if (squad.tier == SquadTier.Boss && squad.troopFab != null)
            {
                try { squad.troopFab.PlayBossEntranceSound(); }
                catch (System.Exception ex) { Log.Ex("WaveEngine.CreateSquad/BossSound", ex); }
            }

            Ping(pos);
            if (C.DiagLogSpawns.Value)
                Log.Verbose("Spawned " + prefab.squadID + " [" + prefab.tier + "] at " + pos + " (attempts " + attempts
                            + ", delay " + attackDelay.ToString("0.0") + "s)");
            return squad;
        }

        private static void Ping(Vector3 pos)
        {
            if (!C.MinimapPings.Value) return;
            // The limit is at least 1, so with pings enabled a wave can always ping at least once.
            if (_pingsThisWave >= Mathf.Max(1, C.MinimapPingLimit.Value)) return;
            if (Minimap.instance == null) return;
            try
            {
                Minimap.instance.Ping(pos, Color.red);
                // The count rises only after Ping returns without throwing.
                _pingsThisWave++;
            }
            catch (System.Exception ex) { Log.Ex("WaveEngine.Ping", ex); }
        }

        // ----- Front selection -----

        private static int ResolveFrontCount(int wave)
        {
            // Without placement features, 2 to 4 fronts, since the integer Random.Range excludes
            // its upper bound.
            if (!C.MasterEnable.Value || !C.EnablePlacement.Value) return Random.Range(2, 5);
            int min = C.FrontsMin.Value;
            int max = C.FrontsMax.Value;
            Cfg.OrderPair(ref min, ref max);
            // Example: FrontsMin 2, FrontsMax 3, FrontsPerWave 0.5 at wave 5 gives extra =
            // floor(0.5 × 4) = 2, added to the roll from RandomRangeSafeInt(2, 3), then clamped to
            // 1..24.
            int extra = Mathf.FloorToInt(Mathf.Max(0f, C.FrontsPerWave.Value) * Mathf.Max(0, wave - 1));
            return Mathf.Clamp(Cfg.RandomRangeSafeInt(min, max) + extra, 1, 24);
        }

        private static void ChooseFronts(List<WorldMapTile> border, int count)
        {
            ActiveFronts.Clear();
            // Null tiles are dropped so every picker can dereference pool entries.
            var pool = new List<WorldMapTile>(border.Count);
            for (int i = 0; i < border.Count; i++)
                if (border[i] != null) pool.Add(border[i]);
            if (pool.Count == 0) return;

            FrontSelection mode = C.MasterEnable.Value && C.EnablePlacement.Value ? C.FrontMode.Value : FrontSelection.Vanilla;
            // Validation runs only outside Vanilla, and the filtered list replaces the pool only
            // if it still holds at least count tiles.
            if (mode != FrontSelection.Vanilla && C.ValidateSpawns.Value)
            {
                var valid = new List<WorldMapTile>(pool.Count);
                for (int i = 0; i < pool.Count; i++)
                    if (SpawnGeometry.ValidateTile(pool[i]) == SpawnGeometry.Reject.None) valid.Add(pool[i]);
                if (valid.Count >= count) pool = valid;
            }

            switch (mode)
            {
                case FrontSelection.Vanilla:       PickRandomFronts(pool, count); break;
                case FrontSelection.MaxSpread:     PickSpreadFronts(pool, count, true); break;
                case FrontSelection.OppositeSides: PickOppositeFronts(pool, count); break;
                case FrontSelection.Clustered:     PickClusteredFronts(pool, count); break;
                case FrontSelection.RoadBiased:    PickRoadBiasedFronts(pool, count); break;
            }

            // If the mode produced no front, for example an enum value not handled above, random
            // selection fills them.
            if (ActiveFronts.Count == 0) PickRandomFronts(pool, count);
        }

        /// <summary>
        /// Picks without replacement, so a pool smaller than count yields fewer fronts.
        /// </summary>
        private static void PickRandomFronts(List<WorldMapTile> pool, int count)
        {
            var remaining = new List<WorldMapTile>(pool);
            for (int i = 0; i < count && remaining.Count > 0; i++)
            {
                int pick = Random.Range(0, remaining.Count);
                ActiveFronts.Add(remaining[pick]);
                remaining.RemoveAt(pick);
            }
        }

        /// <summary>
        /// Farthest-point selection: each step adds the remaining tile whose nearest chosen front
        /// is farthest away, and stops early when that distance falls below FrontMinSeparation; the
        /// shortfall is then filled at random, so separation limits the spread phase, not the
        /// count.
        /// </summary>
        private static void PickSpreadFronts(List<WorldMapTile> pool, int count, bool honourSeparation)
        {
            if (pool.Count == 0) return;
            var remaining = new List<WorldMapTile>(pool);
            int first = Random.Range(0, remaining.Count);
            ActiveFronts.Add(remaining[first]);
            remaining.RemoveAt(first);

            float separation = honourSeparation ? Mathf.Max(0, C.FrontMinSeparation.Value) : 0f;
            while (ActiveFronts.Count < count && remaining.Count > 0)
            {
                int bestIndex = -1;
                float bestDistance = -1f;
                for (int i = 0; i < remaining.Count; i++)
                {
                    float nearest = float.MaxValue;
                    for (int j = 0; j < ActiveFronts.Count; j++)
                    {
                        float distance = TileDistance(remaining[i], ActiveFronts[j]);
                        if (distance < nearest) nearest = distance;
                    }
                    // Strict comparison keeps the earliest tile on ties.
                    if (nearest > bestDistance) { bestDistance = nearest; bestIndex = i; }
                }
                if (bestIndex < 0) break;
                // Example: separation 4 and a best nearest distance of 3 ends the spread phase.
                if (separation > 0f && bestDistance < separation && ActiveFronts.Count > 0) break;

                ActiveFronts.Add(remaining[bestIndex]);
                remaining.RemoveAt(bestIndex);
            }

            // Fill any shortfall at random.
            while (ActiveFronts.Count < count && remaining.Count > 0)
            {
                int pick = Random.Range(0, remaining.Count);
                ActiveFronts.Add(remaining[pick]);
                remaining.RemoveAt(pick);
            }
        }

        /// <summary>
        /// Takes a random first front, then for each further front n aims at baseDir rotated by 180
        /// + 360/count × (n - 1) degrees around the town, taking the remaining tile whose flattened
        /// direction has the largest dot product with that aim.
        /// </summary>
        private static void PickOppositeFronts(List<WorldMapTile> pool, int count)
        {
            if (pool.Count == 0) return;
            WorldMapTile first = pool[Random.Range(0, pool.Count)];
            ActiveFronts.Add(first);

            Vector3 town = SpawnGeometry.TownCentre();
            Vector3 baseDir = first.position - town;
            baseDir.y = 0f;
            // A first tile on the town centre falls back to world forward so Normalize gets a
            // direction.
            if (baseDir.sqrMagnitude < 0.001f) baseDir = Vector3.forward;
            baseDir.Normalize();

            var remaining = new List<WorldMapTile>(pool);
            remaining.Remove(first);
            for (int n = 1; n < count && remaining.Count > 0; n++)
            {
                // Example with count 3: n = 1 aims at 180 degrees, straight opposite the first
                // front, and n = 2 at 300 degrees.
                float angle = 180f + 360f / Mathf.Max(1, count) * (n - 1);
                Vector3 wanted = Quaternion.Euler(0f, angle, 0f) * baseDir;

                int bestIndex = -1;
                float bestDot = -2f;
                for (int i = 0; i < remaining.Count; i++)
                {
                    Vector3 dir = remaining[i].position - town;
                    dir.y = 0f;
                    // Tiles on the town centre have no direction and are never picked here, so
                    // fewer than count fronts can result; ChooseFronts falls back only when none
                    // were picked.
                    if (dir.sqrMagnitude < 0.001f) continue;
                    float dot = Vector3.Dot(dir.normalized, wanted);
                    if (dot > bestDot) { bestDot = dot; bestIndex = i; }
                }
                if (bestIndex < 0) break;

                ActiveFronts.Add(remaining[bestIndex]);
                remaining.RemoveAt(bestIndex);
            }
        }

        /// <summary>
        /// A random seed tile plus its nearest neighbours by TileDistance, up to count tiles.
        /// </summary>
        private static void PickClusteredFronts(List<WorldMapTile> pool, int count)
        {
            if (pool.Count == 0) return;
            WorldMapTile seed = pool[Random.Range(0, pool.Count)];
            ActiveFronts.Add(seed);

            var remaining = new List<WorldMapTile>(pool);
            remaining.Remove(seed);
            remaining.Sort((x, y) => TileDistance(x, seed).CompareTo(TileDistance(y, seed)));
            for (int i = 0; i < remaining.Count && ActiveFronts.Count < count; i++)
                ActiveFronts.Add(remaining[i]);
        }

        /// <summary>
        /// Road tiles come first in random order, and non-road tiles fill whatever remains of
        /// count.
        /// </summary>
        private static void PickRoadBiasedFronts(List<WorldMapTile> pool, int count)
        {
            var roads = new List<WorldMapTile>();
            var others = new List<WorldMapTile>();
            for (int i = 0; i < pool.Count; i++)
            {
                if (pool[i].hasRoad) roads.Add(pool[i]);
                else others.Add(pool[i]);
            }

            while (ActiveFronts.Count < count && roads.Count > 0)
            {
                int pick = Random.Range(0, roads.Count);
                ActiveFronts.Add(roads[pick]);
                roads.RemoveAt(pick);
            }
            while (ActiveFronts.Count < count && others.Count > 0)
            {
                int pick = Random.Range(0, others.Count);
                ActiveFronts.Add(others[pick]);
                others.RemoveAt(pick);
            }
        }

        /// <summary>
        /// Euclidean distance over the q and r coordinates, e.g. dq 3 and dr 4 give 5; a null tile
        /// counts as distance 0.
        /// </summary>
        private static float TileDistance(WorldMapTile a, WorldMapTile b)
        {
            if (a == null || b == null) return 0f;
            int dq = a.q - b.q;
            int dr = a.r - b.r;
            return Mathf.Sqrt(dq * dq + dr * dr);
        }

        // ----- Attack goals -----

        private static void AssignGoals()
        {
            // Writes exactly one entry per active front, in front order; every entry is null when
            // no building can be attacked.
            _frontGoals.Clear();
            GoalSelection mode = C.MasterEnable.Value && C.EnablePlacement.Value ? C.GoalMode.Value : GoalSelection.Vanilla;
            // With placement off, per-front goals apply; with per-front off, the first non-null
            // choice is shared by every front.
            bool perFront = !C.MasterEnable.Value || !C.EnablePlacement.Value || C.OneGoalPerFront.Value;

            List<Building> candidates = AttackableBuildings();
            if (candidates.Count == 0)
            {
                for (int i = 0; i < ActiveFronts.Count; i++) _frontGoals.Add(null);
                return;
            }

            Building shared = null;
            var used = new List<Building>();
            for (int i = 0; i < ActiveFronts.Count; i++)
            {
                if (!perFront)
                {
                    // If ChooseGoal returns null, shared stays null and the next front tries
                    // again.
                    if (shared == null) shared = ChooseGoal(ActiveFronts[i], candidates, mode, used);
                    _frontGoals.Add(shared);
                }
                else
                {
                    Building goal = ChooseGoal(ActiveFronts[i], candidates, mode, used);
                    // used keeps goals distinct across fronts while enough candidates remain.
                    if (goal != null) used.Add(goal);
                    _frontGoals.Add(goal);
                }
            }
        }

        private static Building ChooseGoal(WorldMapTile front, List<Building> candidates, GoalSelection mode, List<Building> used)
        {
            if (candidates.Count == 0) return null;

            var pool = new List<Building>(candidates);
            // Used goals are removed only when candidates outnumber them; e.g. 3 candidates and 3
            // used leaves the full list, so goals start repeating.
            if (used != null && used.Count > 0 && pool.Count > used.Count)
                pool.RemoveAll(b => used.Contains(b));
            if (pool.Count == 0) pool = candidates;

            switch (mode)
            {
                case GoalSelection.Vanilla:
                    return pool[Random.Range(0, pool.Count)];
                case GoalSelection.PreferTowers:
                {
                    List<Building> towers = pool.FindAll(b => b.isTower);
                    // With no tower available, the nearest building of any kind is chosen.
                    return towers.Count > 0 ? Nearest(front, towers) : Nearest(front, pool);
                }
                case GoalSelection.AvoidTowers:
                {
                    List<Building> nonTowers = pool.FindAll(b => !b.isTower);
                    // If every building left is a tower, one is picked at random rather than the
                    // nearest.
                    return nonTowers.Count > 0 ? Nearest(front, nonTowers) : pool[Random.Range(0, pool.Count)];
                }
                case GoalSelection.FarthestFromFront:
                    return Farthest(front, pool);
                // Any mode not listed above takes the building closest to the front.
                default:
                    return Nearest(front, pool);
            }
        }

        private static List<Building> AttackableBuildings()
        {
            // Walls and traps are left out; the result can be empty.
            var result = new List<Building>();
            var entities = EntityManager.instance;
            if (entities == null || entities.allBuildings == null) return result;

            for (int i = 0; i < entities.allBuildings.Count; i++)
            {
                Building building = entities.allBuildings[i];
                if (building == null || building.isWall || building.isTrap) continue;
                result.Add(building);
            }
            return result;
        }

        private static Building Nearest(WorldMapTile from, List<Building> list)
        {
            // Compares squared distances; returns null if every entry is null.
            if (from == null || list.Count == 0) return null;
            Vector3 origin = from.position;
            Building best = null;
            float bestSqr = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                Building building = list[i];
                if (building == null) continue;
                float sqr = (building.transform.position - origin).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = building; }
            }
            return best;
        }

        private static Building Farthest(WorldMapTile from, List<Building> list)
        {
            if (from == null || list.Count == 0) return null;
            Vector3 origin = from.position;
            Building best = null;
            float bestSqr = -1f;
            for (int i = 0; i < list.Count; i++)
            {
                Building building = list[i];
                if (building == null) continue;
                float sqr = (building.transform.position - origin).sqrMagnitude;
                if (sqr > bestSqr) { bestSqr = sqr; best = building; }
            }
            return best;
        }

        // ----- Reinforcements -----

        public static void StartReinforcementPump()
        {
            // All three switches must be on; otherwise reserves are never pumped automatically.
            if (!C.MasterEnable.Value || !C.EnableReinforcements.Value || !C.MecEnabled.Value) return;
            // Only one pump runs at a time; a later SpawnWave leaves the running one in place.
            if (Timing.IsRunning(_reinforceHandle)) return;
            _reinforceHandle = Timing.RunCoroutine(ReinforcementRoutine(), GameClock.WorkSegment, TagReinforce);
        }

        private static IEnumerator<float> ReinforcementRoutine()
        {
            // Optional hold before the first pump, counted from when the pump starts.
            float grace = Mathf.Max(0f, C.ReinforceHoldAfterStart.Value);
            if (grace > 0f) yield return Timing.WaitForSeconds(grace);

            while (true)
            {
                var im = InvasionManager.instance;
                if (im == null) yield break;
                // Ends only when no attack is running and the reserve is empty. After an attack
                // ends with reserves left, it keeps looping at the interval while PumpOnce returns
                // 0.
                if (!im.attackInProgress && (im.invasionReinforcements == null || im.invasionReinforcements.Count == 0))
                    yield break;

                int sent = PumpOnce(im);
                if (sent > 0)
                {
                    // After a batch, a positive ReinforceBatchGap is used, else the normal
                    // interval, which is never shorter than 0.05 seconds.
                    float gap = Mathf.Max(0f, C.ReinforceBatchGap.Value);
                    if (gap > 0f) yield return Timing.WaitForSeconds(gap);
                    else yield return Timing.WaitForSeconds(Mathf.Max(0.05f, C.ReinforceInterval.Value));
                }
                else
                {
                    yield return Timing.WaitForSeconds(Mathf.Max(0.05f, C.ReinforceInterval.Value));
                }
            }
        }

        /// <summary>
        /// Spawns up to ReinforcePerBatch random reserves while live invaders stay under a fraction
        /// of the cap, and returns how many were created.
        /// </summary>
        public static int PumpOnce(InvasionManager im)
        {
            if (im == null || !im.attackInProgress) return 0;
            if (im.invasionReinforcements == null || im.invasionReinforcements.Count == 0) return 0;
            var entities = EntityManager.instance;
            if (entities == null) return 0;

            int cap = ActiveSquadCap(im);
            float fraction = Mathf.Clamp(C.ReinforceCapFraction.Value, 0.05f, 1f);
            // Example: cap 20 and fraction 0.75 give target 15; with 12 alive, room is 3, so
            // ReinforcePerBatch 5 gives a batch of 3.
            int target = Mathf.Max(1, Mathf.FloorToInt(cap * fraction));

            int alive;
            // A failing query ends the step before any reserve is taken.
            try { alive = entities.GetInvasionSquads(false, true).Count; }
            catch (System.Exception ex) { Log.Ex("WaveEngine.PumpOnce/GetInvasionSquads", ex); return 0; }

            int room = target - alive;
            if (room <= 0) return 0;

            int batch = Mathf.Min(room, Mathf.Max(1, C.ReinforcePerBatch.Value));
            int sent = 0;
            for (int i = 0; i < batch; i++)
            {
                if (im.invasionReinforcements.Count == 0) break;
                int pick = Random.Range(0, im.invasionReinforcements.Count);
                Squad prefab = im.invasionReinforcements[pick];
                // The squad leaves the reserve before spawning, so one that fails to spawn is
                // dropped rather than returned.
                im.invasionReinforcements.RemoveAt(pick);
                if (prefab == null) continue;

                WorldMapTile front = ReinforcementFront();
                if (front == null) continue;

                Building goal = null;
                if (ActiveFronts.Count > 0)
                {
                    // The goal follows the front's index in ActiveFronts; a border tile that is
                    // not a front falls back to a random attack building.
                    int frontIndex = ActiveFronts.IndexOf(front);
                    if (frontIndex >= 0 && frontIndex < _frontGoals.Count) goal = _frontGoals[frontIndex];
                }
                if (goal == null) goal = InvasionManager.GetRandomAttackBuilding();

                float delay = Cfg.RandomRangeSafe(C.ReinforceAttackDelayMin.Value, C.ReinforceAttackDelayMax.Value);
                // sent serves as the placement index, so successful spawns take slots 0, 1, 2 of
                // the batch.
                Squad spawned = CreateSquad(prefab, front, sent, batch, goal, delay);
                if (spawned != null) sent++;
            }

            if (sent > 0)
            {
                if (GUIInvasionStatusPanel.instance != null)
                {
                    try { GUIInvasionStatusPanel.instance.UpdateDisplay(); }
                    catch (System.Exception ex) { Log.Ex("WaveEngine.PumpOnce/UpdateDisplay", ex); }
                }
                if (C.DiagLogSpawns.Value)
                    Log.Verbose("Reinforcements: sent " + sent + ", " + im.invasionReinforcements.Count + " still waiting.");
            }
            return sent;
        }

        /// <summary>
        /// Returns a random active front when reinforcing at fronts is on, otherwise a random
        /// border tile; null when the world map or its entrance data is missing.
        /// </summary>
        private static WorldMapTile ReinforcementFront()
        {
            bool atFronts = C.MasterEnable.Value && C.EnableReinforcements.Value && C.ReinforceAtFronts.Value;
            if (atFronts && ActiveFronts.Count > 0)
            {
                WorldMapTile front = ActiveFronts[Random.Range(0, ActiveFronts.Count)];
                if (front != null) return front;
            }

            var wmm = WorldMapManager.instance;
            if (wmm == null || wmm.entranceData == null) return null;
            return wmm.entranceData.RandomBorderTile();
        }

        public static int ActiveSquadCap(InvasionManager im)
        {
            var entities = EntityManager.instance;
            // Defaults to 15 without an EntityManager. Runtime.ApplySquadCapOverride has already
            // written the override and the endless bonus into maxActiveSquads, so the cap is read
            // as it stands; the result is at least 1.
            int cap = entities != null ? entities.maxActiveSquads : 15;
            return Mathf.Max(1, cap);
        }

        /// <summary>
        /// Fisher-Yates shuffle; Random.Range(0, i + 1) covers 0 to i because the integer upper
        /// bound is exclusive.
        /// </summary>
        private static void ShuffleInPlace<T>(List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
