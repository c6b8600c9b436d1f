/*
 * Harmony prefix, postfix and finalizer hooks that reroute the game's character AI, navigation,
 * warping, siege targeting, combat and sampling calls into the mod's own services. Each hook
 * checks its config switches first. When a switch is off it returns true so the game's method runs
 * unchanged. Prefixes that take over write the answer into __result and return false to skip the
 * game's method. Most catch blocks log and return true, so a failure in the mod's code falls back
 * to stock behaviour. The warp hooks are the exception and keep the warp suppressed. Shared state
 * is limited to the reinforcement flag and the bound private-method delegates; everything else
 * lives in Registry's per-agent and per-squad states.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI {
    public static class Patches {
        /// <summary>
        /// Set only between Reinforcement_Prefix and Reinforcement_Finalizer, so SpawnTroop_Prefix
        /// can tell reinforcement spawns from every other spawn; a single flag, so nesting is not
        /// counted.
        /// </summary>
        private static bool _inReinforce;

        /// <summary>
        /// Open-instance delegate bound once to the private TroopLogic, letting AILogic_Prefix run
        /// a follower's stock troop behaviour without the rest of AILogic.
        /// </summary>
        private static readonly System.Action<CharacterAI> TroopLogic =
            AccessTools.MethodDelegate<System.Action<CharacterAI>>(
                AccessTools.Method(typeof(CharacterAI), "TroopLogic"));


        /// <summary>
        /// Throttles repathing: while the injected movementUpdateTimer is positive it is counted
        /// down by deltaTime and success is reported without touching the agent; when it runs out
        /// it is reset to RepathInterval and PathService.MoveTo decides the move and the result.
        /// </summary>
        public static bool MoveToPosition_Prefix(CharacterAI __instance, ref bool __result,
            Vector3 position, bool warpOnInvalid, bool navPos,
            ref float ___movementUpdateTimer, NavMeshAgent ___navAgent, Character ___character) {
            if (!C.Nav) {
                return true;
            }
            try {
                if (___movementUpdateTimer > 0f) {
                    ___movementUpdateTimer = ___movementUpdateTimer - TimeManager.deltaTime;
                    __result = true;
                    return false;
                }
                ___movementUpdateTimer = C.RepathInterval.Value;
                __result = PathService.MoveTo(__instance, ___character, ___navAgent, position, navPos);
                return false;
            } catch (Exception ex) {
                Log.Ex("MoveToPosition", ex);
                return true;
            }
        }

        /// <summary>
        /// Replaces the stock path-distance query with PathService.PathDistance, which may answer
        /// from its cache and returns -1 when no complete path exists.
        /// </summary>
        public static bool GetPathDistance_Prefix(ref float __result, Vector3 fromPos, Vector3 toPos,
            NavMeshAgent filterAgent) {
            if (!C.Perf && !C.Bugfix) {
                return true;
            }
            try {
                __result = PathService.PathDistance(fromPos, toPos, filterAgent);
                return false;
            } catch (Exception ex) {
                Log.Ex("GetPathDistance", ex);
                return true;
            }
        }

        /// <summary>
        /// Runs after the stock update, so the speed it edits is the one the game just set.
        /// </summary>
        public static void UpdateNavAgent_Postfix(Character ___character, NavMeshAgent ___navAgent,
            bool ___combatMoving) {
            try {
                if (___navAgent == null || ___character == null) {
                    return;
                }
                if (!C.NoTeleport && !C.Nav) {
                    return;
                }
                Character ch = ___character;
                AgentState st = Registry.AgentOrNull(ch);
                if (st == null || st.Held) {
                    return;
                }
                // Road preference applies only to squad members with navigation enabled.
                bool wantRoad = C.Nav && C.PreferRoads.Value && ch.squad != null;
                // The swap happens once per agent and only while area 0 still has its default cost
                // of 1, so a cost set elsewhere is not overwritten; RoadCost records that this
                // hook owns the change. PathService.PathDistance folds these costs into its cache
                // key.
                if (wantRoad && !st.RoadCost && Mathf.Approximately(___navAgent.GetAreaCost(0), 1f)) {
                    ___navAgent.SetAreaCost(0, C.OffRoadCost.Value);
                    ___navAgent.SetAreaCost(3, 1f);
                    st.RoadCost = true;
                } else if (!wantRoad && st.RoadCost) {
                    ___navAgent.SetAreaCost(0, 1f);
                    st.RoadCost = false;
                }
                if (___combatMoving) {
                    return;
                }
                if (ch.status.isInCombat) {
                    return;
                }
                TimeManager tm = TimeManager.instance;
                if (tm == null) {
                    return;
                }
                // Regrouping is set by WarpToSquad_Prefix: instead of being warped, the follower
                // runs back at runSpeed × RegroupRunMult, scaled by timeScale so the catch-up rate
                // holds at any game speed.
                if (st.Regrouping && !ch.isSquadLeader) {
                    ___navAgent.speed = ch.stats.runSpeed * C.RegroupRunMult.Value * tm.timeScale;
                    return;
                }
                // Example: with LeaderWaitFraction 0.3 and a third of the squad straggling, a
                // leader at speed 4 with LeaderSlowdown 0.5 moves at 2 until they catch up.
                if (ch.isSquadLeader && ch.squad != null && C.LeaderWaitsForStragglers.Value) {
                    SquadState ss = Registry.SquadOrNull(ch.squad);
                    if (ss != null && ss.StragglerFraction >= C.LeaderWaitFraction.Value) {
                        ___navAgent.speed = ___navAgent.speed * C.LeaderSlowdown.Value;
                    }
                }
            } catch (Exception ex) {
                Log.Ex("UpdateNavAgent", ex);
            }
        }

        /// <summary>
        /// Warps still go through while NoTeleport.IsLive says the character is not live yet
        /// (spawning); afterwards the warp becomes a normal walk toward the same point, when the
        /// agent is on the mesh.
        /// </summary>
        public static bool WarpToPosition_Prefix(CharacterAI __instance, Vector3 position,
            Character ___character, NavMeshAgent ___navAgent) {
            if (!C.NoTeleport) {
                return true;
            }
            try {
                if (!NoTeleport.IsLive(___character)) {
                    Telemetry.WarpsAllowedAtSpawn++;
                    return true;
                }
                Telemetry.WarpsBlocked++;
                if (___navAgent != null && ___navAgent.enabled && ___navAgent.isOnNavMesh) {
                    __instance.MoveNavAgent(position);
                }
                return false;
            } catch (Exception ex) {
                Log.Ex("WarpToPosition", ex);
                // Returns false here too, so an error never lets a blocked warp through.
                return false;
            }
        }

        public static bool WarpToNavMesh_Prefix(Character ___character) {
            if (!C.NoTeleport) {
                return true;
            }
            try {
                if (!NoTeleport.IsLive(___character)) {
                    Telemetry.WarpsAllowedAtSpawn++;
                    return true;
                }
                Telemetry.WarpsBlocked++;
                // Instead of snapping onto the mesh, the unit is asked to walk out, with half the
                // carve wait timeout as its limit.
                NoTeleport.BeginWalkOut(___character, "stock WarpToNavMesh",
                    C.CarveWaitTimeout.Value * 0.5f);
                return false;
            } catch (Exception ex) {
                Log.Ex("WarpToNavMesh", ex);
                return false;
            }
        }

        /// <summary>
        /// Blocks every squad warp while NoTeleport is on. Flagging Regrouping gives the faster run
        /// in UpdateNavAgent_Postfix. Zeroing the timer makes the next MoveToPosition_Prefix call
        /// repath at once rather than wait out the throttle.
        /// </summary>
        public static bool WarpToSquad_Prefix(Character ___character, ref float ___movementUpdateTimer) {
            if (!C.NoTeleport) {
                return true;
            }
            try {
                Telemetry.WarpsBlocked++;
                AgentState st = Registry.AgentOrNull(___character);
                if (st != null) {
                    st.Regrouping = true;
                }
                ___movementUpdateTimer = 0f;
            } catch (Exception ex) {
                Log.Ex("WarpToSquad", ex);
            }
            return false;
        }

        public static bool SquadWarpLogic_Prefix() {
            return !C.NoTeleport;
        }

        /// <summary>
        /// Records the spawn position as the first LastPos and marks the agent started;
        /// Registry.Agent creates the state when none exists.
        /// </summary>
        public static void Character_Start_Postfix(Character __instance) {
            try {
                AgentState st = Registry.Agent(__instance);
                st.Started = true;
                if (__instance.myTransform != null) {
                    st.LastPos = __instance.myTransform.position;
                    st.HasLastPos = true;
                }
            } catch (Exception ex) {
                Log.Ex("Character.Start", ex);
            }
        }

        public static void PlaceBuilding_Postfix(Building __instance) {
            try {
                // Bumping the world version makes every cached path distance stale, because
                // PathService.PathDistance compares the entry's Version. Spatial.Invalidate drops
                // the spatial index for the new footprint.
                Registry.BumpWorld();
                Spatial.Invalidate();
                if (!C.NoTeleport || __instance == null) {
                    return;
                }
                // Units standing on the new footprint walk off it; the returned count is only used
                // for logging.
                int walkers = NoTeleport.WalkOutOfTiles(__instance.occupyingTiles,
                    "building placed: " + __instance.name, false);
                if (walkers > 0 && C.LogWalkOuts.Value) {
                    Log.Info("Placing " + __instance.name + ": " + walkers + " unit(s) walk out of the footprint.");
                }
            } catch (Exception ex) {
                Log.Ex("PlaceBuilding", ex);
            }
        }

        /// <summary>
        /// Replaces the stock reposition with walk-outs. The stock method is skipped even when the
        /// walk-out throws.
        /// </summary>
        public static bool RepositionCharacters_Prefix(Building __instance) {
            if (!C.NoTeleport) {
                return true;
            }
            try {
                NoTeleport.WalkOutOfTiles(__instance.occupyingTiles, "stock reposition", true);
            } catch (Exception ex) {
                Log.Ex("RepositionCharacters", ex);
            }
            return false;
        }

        public static void CloseGate_Postfix(BuildingGate __instance) {
            try {
                Registry.BumpWorld();
                // No walk-out when the gate reports craftingReady; the world version is bumped
                // either way.
                if (!C.NoTeleport || __instance == null || __instance.status.craftingReady) {
                    return;
                }
                Telemetry.GateWalkOuts += NoTeleport.WalkOutOfTiles(__instance.occupyingTiles,
                    "gate closing", false);
            } catch (Exception ex) {
                Log.Ex("CloseGate", ex);
            }
        }

        /// <summary>
        /// Opening a gate changes walkable space, so cached path distances must go stale too.
        /// </summary>
        public static void OpenGate_Postfix() {
            Registry.BumpWorld();
        }

        public static void Reinforcement_Prefix() {
            _inReinforce = true;
        }

        /// <summary>
        /// Used as a Harmony finalizer so the flag is cleared even if the reinforcement method
        /// throws.
        /// </summary>
        public static void Reinforcement_Finalizer() {
            _inReinforce = false;
        }

        public static bool SpawnTroop_Prefix(Squad __instance, ref Character __result,
            bool updateFormation, bool captain, Character charFab) {
            // Only reinforcement spawns in MarchFromKeep mode are redirected.
            if (!_inReinforce || !C.On || C.ReinforcementArrival.Value != ArrivalMode.MarchFromKeep) {
                return true;
            }
            // Captains and explicit prefabs keep the stock spawn.
            if (captain || charFab != null) {
                return true;
            }
            try {
                Character ch = NoTeleport.SpawnAtKeep(__instance, updateFormation);
                // A null from SpawnAtKeep means no keep spawn was possible, so the stock spawn
                // runs instead.
                if (ch == null) {
                    return true;
                }
                __result = ch;
                return false;
            } catch (Exception ex) {
                Log.Ex("SpawnTroop", ex);
                return true;
            }
        }

        public static bool UpdateFormation_Prefix(Squad __instance) {
            if (!FormationPlanner.Handles) {
                return true;
            }
            try {
                FormationPlanner.Update(__instance);
                return false;
            } catch (Exception ex) {
                Log.Ex("UpdateFormation", ex);
                return true;
            }
        }

        /// <summary>
        /// Lets a squad's intent override per-unit AI: leaders head to IntentPoint, or stop for
        /// Regroup, and followers run only TroopLogic. Any of these leave the stock AILogic in
        /// charge: no squad state, intent None, a unit that cannot move or is attacking, or a
        /// Defenders squad with a player order.
        /// </summary>
        public static bool AILogic_Prefix(CharacterAI __instance, Character ___character,
            ref bool ___combatMoving) {
            if (!C.On) {
                return true;
            }
            try {
                Character ch = ___character;
                if (ch == null || ch.isPlayer) {
                    return true;
                }
                Squad sq = ch.squad;
                if (sq == null) {
                    return true;
                }
                SquadState st = Registry.SquadOrNull(sq);
                if (st == null || st.Intent == SquadIntent.None) {
                    return true;
                }
                if (!ch.canMove || ch.status.isAttacking) {
                    return true;
                }
                // A specific player order beats owned intent on the player's own squads.
                if (sq.team == Team.Defenders && SquadBrain.HasOrder(sq)) {
                    return true;
                }
                // Cleared so a unit pulled out of combat movement by intent is not still treated
                // as combat-moving by the nav update hook.
                ___combatMoving = false;
                if (ch.isSquadLeader) {
                    if (st.Intent == SquadIntent.Regroup) {
                        __instance.StopNavAgent();
                    } else {
                        __instance.MoveToPosition(st.IntentPoint, false, false);
                    }
                } else {
                    TroopLogic(__instance);
                }
                return false;
            } catch (Exception ex) {
                Log.Ex("AILogic", ex);
                return true;
            }
        }

        public static bool GetInvaderAttackBuilding_Prefix(Squad __instance, ref Building __result,
            ref WorldMapTile attackTile) {
            // Bypass lets Siege call the stock routine itself without being intercepted again.
            if (!Siege.HandlesRouting || Siege.Bypass) {
                return true;
            }
            try {
                __result = Siege.GetInvaderAttackBuilding(__instance, out attackTile);
                return false;
            } catch (Exception ex) {
                Log.Ex("GetInvaderAttackBuilding", ex);
                return true;
            }
        }

        /// <summary>
        /// The replacement only runs for Nearest tower selection and when either the siege AI or
        /// the bug fixes are enabled.
        /// </summary>
        public static bool CheckInvaderAttackTower_Prefix(Squad __instance) {
            if (!C.On || C.TowerPick.Value != TowerSelection.Nearest ||
                (!C.EnableSiegeAI.Value && !C.FixVanillaBugs.Value)) {
                return true;
            }
            try {
                Siege.CheckInvaderAttackTower(__instance);
                return false;
            } catch (Exception ex) {
                Log.Ex("CheckInvaderAttackTower", ex);
                return true;
            }
        }

        public static bool GetBuildingsInRange_Prefix(Squad __instance, ref List<Building> __result,
            float range, bool needLineOfSight) {
            if (!C.Bugfix) {
                return true;
            }
            try {
                __result = Siege.GetBuildingsInRange(__instance, range, needLineOfSight);
                return false;
            } catch (Exception ex) {
                Log.Ex("GetBuildingsInRange", ex);
                return true;
            }
        }

        public static bool GetCombatTarget_Prefix(CharacterAI __instance, ref Character __result,
            Character ___character) {
            if (!C.On || !C.EnableCombatAI.Value || C.Targeting.Value != TargetMode.Utility) {
                return true;
            }
            try {
                __result = UnitBrain.PickMeleeTarget(__instance, ___character);
                return false;
            } catch (Exception ex) {
                Log.Ex("GetCombatTarget", ex);
                return true;
            }
        }

        /// <summary>
        /// Resolves a strafe style. With combat AI off it is Vanilla, and the bug-fix switch
        /// upgrades Vanilla to Balanced. A Vanilla result leaves the stock move in place. Otherwise
        /// UnitBrain's return is inverted: true (handled) skips the stock method, false lets it
        /// run.
        /// </summary>
        public static bool DecideCombatMove_Prefix(CharacterAI __instance, Character ___character) {
            if (!C.On) {
                return true;
            }
            StrafeStyle style = C.EnableCombatAI.Value ? C.Strafe.Value : StrafeStyle.Vanilla;
            if (style == StrafeStyle.Vanilla && C.FixVanillaBugs.Value) {
                style = StrafeStyle.Balanced;
            }
            if (style == StrafeStyle.Vanilla) {
                return true;
            }
            try {
                return !UnitBrain.DecideCombatMove(__instance, ___character, style);
            } catch (Exception ex) {
                Log.Ex("DecideCombatMove", ex);
                return true;
            }
        }

        public static bool GetRelocationPosition_Prefix(CharacterAI __instance, ref Vector3 __result,
            Character ___character) {
            if (!C.On || !C.EnableCombatAI.Value || C.Relocation.Value != RelocationMode.Flank) {
                return true;
            }
            try {
                Vector3 p = UnitBrain.FlankPosition(__instance, ___character);
                // Vector3.zero is treated as "no flank found", falling back to the stock
                // relocation.
                if (p == Vector3.zero) {
                    return true;
                }
                __result = p;
                return false;
            } catch (Exception ex) {
                Log.Ex("GetRelocationPosition", ex);
                return true;
            }
        }

        public static bool GetRangedTarget_Prefix(ref Character __result, Character ___character) {
            if (!C.On || !C.EnableCombatAI.Value || C.RangedTargeting.Value != TargetMode.Utility) {
                return true;
            }
            try {
                __result = UnitBrain.PickRangedTarget(___character);
                return false;
            } catch (Exception ex) {
                Log.Ex("GetRangedTarget", ex);
                return true;
            }
        }

        /// <summary>
        /// Chooses the target now, but defers the shot through RangedScheduler by a random 0–0.5 s
        /// so many archers do not fire on the same frame.
        /// </summary>
        public static bool DoRangedAttack_Prefix(CharacterAI __instance) {
            if (!C.On || !C.EnableCoroutineBatching.Value || !C.RangedGameClock.Value) {
                return true;
            }
            try {
                __instance.rangedTarget = __instance.GetRangedTarget();
                RangedScheduler.Schedule(__instance, UnityEngine.Random.Range(0f, 0.5f));
                return false;
            } catch (Exception ex) {
                Log.Ex("DoRangedAttack", ex);
                return true;
            }
        }

        public static bool Turret_GetTarget_Prefix(Turret __instance, ref Character __result) {
            if (!Towers.Handles) {
                return true;
            }
            try {
                __result = Towers.PickTarget(__instance);
                return false;
            } catch (Exception ex) {
                Log.Ex("Turret.GetTarget", ex);
                return true;
            }
        }

        public static bool GetEnemyCharactersInRange_Prefix(ref List<Character> __result,
            Character character, float range) {
            if (!C.Perf || !C.SpatialGrid.Value) {
                return true;
            }
            try {
                __result = Spatial.EnemiesInRange(character, range);
                return false;
            } catch (Exception ex) {
                Log.Ex("GetEnemyCharactersInRange", ex);
                return true;
            }
        }

        /// <summary>
        /// Registers the mover with MovementSampler and replaces the stock FixedUpdate with just
        /// its speed bookkeeping. The world velocity is turned into local axes, and both components
        /// are negated before being stored as forward and side speed.
        /// </summary>
        public static bool CharacterMovement_FixedUpdate_Prefix(CharacterMovement __instance, Transform ___myTransform) {
            if (!C.On || !C.EnableCoroutineBatching.Value || !C.BatchMovementSampling.Value) {
                return true;
            }
            try {
                MovementSampler.Mark(__instance, ___myTransform);
                Vector3 local = ___myTransform.InverseTransformDirection(__instance.curMovementVelocity);
                __instance.currentForwardSpeed = local.z * -1f;
                __instance.currentSideSpeed = local.x * -1f;
                return false;
            } catch (Exception ex) {
                Log.Ex("CharacterMovement.FixedUpdate", ex);
                return true;
            }
        }

        /// <summary>
        /// These three delegates call the private per-frame steps of Projectile in the order
        /// Projectile_Update_Prefix runs them.
        /// </summary>
        private static readonly System.Action<Projectile> ProjectileModelLogic =
            AccessTools.MethodDelegate<System.Action<Projectile>>(
                AccessTools.Method(typeof(Projectile), "ProjectileModelLogic"));

        private static readonly System.Action<Projectile> StraightMovementLogic =
            AccessTools.MethodDelegate<System.Action<Projectile>>(
                AccessTools.Method(typeof(Projectile), "StraightMovementLogic"));

        private static readonly System.Action<Projectile> DistanceLogic =
            AccessTools.MethodDelegate<System.Action<Projectile>>(
                AccessTools.Method(typeof(Projectile), "DistanceLogic"));

        public static bool Projectile_Update_Prefix(Projectile __instance, Transform ___myTransform) {
            if (!C.On || !C.EnableCoroutineBatching.Value || !C.BatchProjectileSampling.Value) {
                return true;
            }
            try {
                // When the sampler does not accept the projectile, the full stock Update runs.
                if (!ProjectileSampler.Mark(__instance, ___myTransform)) {
                    return true;
                }
                ProjectileModelLogic(__instance);
                StraightMovementLogic(__instance);
                DistanceLogic(__instance);
                return false;
            } catch (Exception ex) {
                Log.Ex("Projectile.Update", ex);
                return true;
            }
        }
    }
}
