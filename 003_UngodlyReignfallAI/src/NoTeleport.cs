/*
 * Moves characters that sit over given tiles or off the navmesh to the nearest navmesh point by
 * sliding their transform frame by frame instead of warping them. WalkOutOfTiles finds live
 * characters over the tiles and hands each one to BeginWalkOut. BeginWalkOut sets the character's
 * AgentState.Held and starts the WalkOut coroutine, which clears Held when it ends. SpawnAtKeep
 * separately places a new defender troop at the keep entrance, but only when a path to its squad
 * exists.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI
{
    public static class NoTeleport
    {
        /// <summary>
        /// Common MEC tag on every walk-out coroutine, so they can be addressed together through
        /// tag-based calls.
        /// </summary>
        public const string Tag = "UngodlyReignfallAI.WalkOut";

        /// <summary>
        /// Only characters whose registry state exists and has Started count as live.
        /// </summary>
        public static bool IsLive(Character c)
        {
            if (c == null) return false;
            var st = Registry.AgentOrNull(c);
            return st != null && st.Started;
        }

        public static void BeginWalkOut(Character c, string reason, float carveWait)
        {
            if (c == null || c.navAgent == null || !c.status.isAlive) return;
            var st = Registry.Agent(c);
            // Held allows one coroutine per character, so a second request while one runs is
            // ignored.
            if (st.Held) return; // already scheduled to walk out
            st.Held = true;
            Telemetry.WalkOutsStarted++;
            if (C.LogWalkOuts.Value)
                Log.Info("Walk-out started for " + (c.characterName ?? c.name) + " (" + reason + ")");
            Timing.RunCoroutine(WalkOut(c, st, carveWait), Segment.Update, Tag);
        }

        public static int WalkOutOfTiles(List<WorldMapTile> tiles, string reason, bool onlyIfOffMesh)
        {
            var em = EntityManager.instance;
            if (em == null || tiles == null || tiles.Count == 0 || TileGrid.Nav == null) return 0;
            float half = TileGrid.Nav.nodeSize * 0.5f;
            int count = 0;
            var chars = em.allCharacters;
            for (int i = 0; i < chars.Count; i++)
            {
                var c = chars[i];
                if (c == null || !c.status.isAlive || c.navAgent == null || !IsLive(c)) continue;
                Vector3 p = c.myTransform.position;
                // Reach is half a nav node plus body radius plus 0.25. With node size 4 and radius
                // 0.5, a character within 2.75 of a tile centre on both x and z counts as over it,
                // and height is ignored.
                float reach = half + c.characterRadius + 0.25f;
                bool over = false;
                for (int t = 0; t < tiles.Count; t++)
                {
                    var tile = tiles[t];
                    if (tile == null) continue;
                    Vector3 tp = tile.position;
                    if (Mathf.Abs(p.x - tp.x) > reach || Mathf.Abs(p.z - tp.z) > reach) continue;
                    over = true;
                    break;
                }
                if (!over) continue;
                // With onlyIfOffMesh set, characters whose agent is enabled and who stand within
                // 0.3 of the mesh are left alone.
                if (onlyIfOffMesh && c.navAgent.enabled && PathService.OnMesh(p, 0.3f))
                    continue;
                BeginWalkOut(c, reason, C.CarveWaitTimeout.Value);
                count++;
            }
            return count;
        }

        public static Character SpawnAtKeep(Squad sq, bool updateFormation)
        {
            // Returns null unless the squad is a non-invader defender with a troop prefab, the
            // keep is placed and intact, its entrance snaps onto the mesh within 4 units, and the
            // path distance from there to the leader or squad is not negative.
            if (sq.team != Team.Defenders || sq.isInvader || sq.troopFab == null) return null;
            var tm = TownManager.instance;
            var keep = tm != null ? tm.keep : null;
            if (keep == null || !keep.status.placed || keep.status.isDestroyed) return null;
            Vector3 entrance;
            if (!PathService.Sample(keep.entrancePosition, 4f, -1, out entrance)) return null;
            Vector3 anchor = sq.leader != null ? sq.leader.myTransform.position : sq.transform.position;
            if (CharacterAI.GetPathDistance(entrance, anchor, null) < 0f) return null;
            Vector3 face = MathX.FlatDir(entrance, anchor);
            // The new troop faces its squad, falling back to the keep's rotation when the flat
            // direction is zero.
            Quaternion rot = face != Vector3.zero ? Quaternion.LookRotation(face) : keep.transform.rotation;
            var c = Object.Instantiate(sq.troopFab, entrance, rot);
            sq.AssignTroop(c);
            c.traits.isCaptain = false;
            if (updateFormation) sq.UpdateFormation();
            Telemetry.ReinforcementsMarched++;
            return c;
        }

        /// <summary>
        /// Works in two phases with the agent disabled throughout: it first waits for the character
        /// to leave the mesh, then slides it to an exit point.
        /// </summary>
        static IEnumerator<float> WalkOut(Character c, AgentState st, float carveWait)
        {
            var ag = c.navAgent;
            Transform tr = c.myTransform;
            bool agentWasOn = ag.enabled;
            if (ag.enabled) ag.enabled = false;

            float waited = 0f;
            // Waits up to carveWait seconds while the character still stands on the mesh, stopping
            // early once it does not; the agent is switched off again each frame in case it was
            // re-enabled.
            while (carveWait > 0f && waited < carveWait && c != null && tr != null)
            {
                if (!PathService.OnMesh(tr.position, 0.3f))
                    break;
                waited += TimeManager.deltaTime;
                if (ag != null && ag.enabled) ag.enabled = false;
                yield return Timing.WaitForOneFrame;
            }

            if (c != null && tr != null && c.status.isAlive)
            {
                Vector3 exit;
                if (FindExit(tr.position, C.WalkOutMaxDistance.Value, ag != null ? ag.areaMask : -1, out exit))
                {
                    float speed = Mathf.Max(0.5f, c.stats.baseMoveSpeed) * C.WalkOutSpeedMult.Value;
                    // Total travel is capped at three times WalkOutMaxDistance, so the slide ends
                    // even if the exit is never reached.
                    float walked = 0f, limit = C.WalkOutMaxDistance.Value * 3f;
                    while (c != null && tr != null && c.status.isAlive && walked < limit)
                    {
                        Vector3 p = tr.position;
                        if (MathX.FlatDist(p, exit) <= 0.05f && Mathf.Abs(p.y - exit.y) <= 0.05f) break;
                        float dt = TimeManager.deltaTime;
                        if (dt > 0f)
                        {
                            float step = speed * dt;
                            // Horizontal and vertical moves each advance by the same step, so a
                            // point 3 across and 1 down settles its height first.
                            Vector3 f = Vector3.MoveTowards(new Vector3(p.x, 0, p.z), new Vector3(exit.x, 0, exit.z), step);
                            float y = Mathf.MoveTowards(p.y, exit.y, step);
                            tr.position = new Vector3(f.x, y, f.z);
                            walked += step;
                            if (c.charMove != null) c.charMove.TurnTowardsPosition(exit, c.stats.turnSpeed, true);
                        }
                        if (ag != null && ag.enabled) ag.enabled = false;
                        yield return Timing.WaitForOneFrame;
                    }
                }
            }

            if (c != null)
            {
                // The agent is re-enabled only if it was on when the walk-out began and the
                // character is still alive. Held is cleared whatever the outcome.
                if (ag != null && agentWasOn && c.status.isAlive && !ag.enabled)
                    ag.enabled = true;
                if (c.charAI != null) c.charAI.ResetMovementUpdateTimer();
            }
            st.Held = false;
            Telemetry.WalkOutsCompleted++;
        }

        /// <summary>
        /// Samples at radius 0.5, 1, 2, 4 and so on while within maxDist, then once at maxDist
        /// itself; for maxDist 6 that is 0.5, 1, 2, 4, then 6. On failure, exit is the start point
        /// and the method returns false.
        /// </summary>
        static bool FindExit(Vector3 from, float maxDist, int mask, out Vector3 exit)
        {
            for (float r = 0.5f; r <= maxDist + 0.001f; r *= 2f)
            {
                if (NavMesh.SamplePosition(from, out NavMeshHit hit, r, mask))
                {
                    exit = hit.position;
                    return true;
                }
            }
            if (NavMesh.SamplePosition(from, out NavMeshHit far, maxDist, mask))
            {
                exit = far.position;
                return true;
            }
            exit = from;
            return false;
        }
    }
}
