/*
 * Declares as data which game methods get hooked and which handler names attach to each. PatchSpec
 * is an immutable record holding a target type, a method name and its parameter types, together
 * with prefix, postfix and finalizer handler names, each null where the entry has none.
 * PatchTable.All gathers every target into one static array, grouped by the class being hooked.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

namespace UngodlyReignfallAI
{
    public sealed class PatchSpec
    {
        public readonly Type Type;
        public readonly string Method;
        /// <summary>
        /// Args picks one overload by its exact parameter types; an empty array selects the
        /// parameterless one.
        /// </summary>
        public readonly Type[] Args;
        public readonly string Prefix;
        public readonly string Postfix;
        public readonly string Finalizer;

        public PatchSpec(Type type, string method, Type[] args, string prefix, string postfix, string finalizer)
        {
            Type = type;
            Method = method;
            Args = args;
            Prefix = prefix;
            Postfix = postfix;
            Finalizer = finalizer;
        }

        /// <summary>
        /// Id joins the type's simple name and the method name, so Building.PlaceBuilding and
        /// BuildingKeep.PlaceBuilding get distinct Ids while sharing the handler name
        /// PlaceBuilding_Postfix.
        /// </summary>
        public string Id { get { return Type.Name + "." + Method; } }
    }

    public static class PatchTable
    {
        /// <summary>
        /// Shared empty parameter list for the many targets that take no arguments.
        /// </summary>
        static readonly Type[] None = Type.EmptyTypes;

        /// <summary>
        /// Every entry sets exactly one handler except ReinforcementLogic, which pairs a prefix
        /// with a finalizer. GetInvaderAttackBuilding is matched through MakeByRefType because its
        /// single WorldMapTile parameter is passed by reference, and a plain WorldMapTile type
        /// would not match it. Order runs from CharacterAI movement and warping, through its combat
        /// and ranged decisions, then Character, movement, projectile and entity queries, Squad
        /// behaviour, and finally building, gate and turret events.
        /// </summary>
        public static readonly PatchSpec[] All = new[]
        {
            new PatchSpec(typeof(CharacterAI), "MoveToPosition",
                new[] { typeof(Vector3), typeof(bool), typeof(bool) }, "MoveToPosition_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "GetPathDistance",
                new[] { typeof(Vector3), typeof(Vector3), typeof(NavMeshAgent) }, "GetPathDistance_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "UpdateNavAgent", None,
                null, "UpdateNavAgent_Postfix", null),
            new PatchSpec(typeof(CharacterAI), "WarpToPosition",
                new[] { typeof(Vector3) }, "WarpToPosition_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "WarpToNavMesh", None, "WarpToNavMesh_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "WarpToSquad", None, "WarpToSquad_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "SquadWarpLogic", None, "SquadWarpLogic_Prefix", null, null),

            new PatchSpec(typeof(CharacterAI), "AILogic", None, "AILogic_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "GetCombatTarget", None, "GetCombatTarget_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "DecideCombatMove", None, "DecideCombatMove_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "GetRelocationPosition", None, "GetRelocationPosition_Prefix", null, null),

            new PatchSpec(typeof(CharacterAI), "GetRangedTarget", None, "GetRangedTarget_Prefix", null, null),
            new PatchSpec(typeof(CharacterAI), "DoRangedAttack", None, "DoRangedAttack_Prefix", null, null),

            new PatchSpec(typeof(Character), "Start", None, null, "Character_Start_Postfix", null),
            new PatchSpec(typeof(CharacterMovement), "FixedUpdate", None, "CharacterMovement_FixedUpdate_Prefix", null, null),
            new PatchSpec(typeof(Projectile), "Update", None, "Projectile_Update_Prefix", null, null),
            new PatchSpec(typeof(EntityManager), "GetEnemyCharactersInRange",
                new[] { typeof(Character), typeof(float) }, "GetEnemyCharactersInRange_Prefix", null, null),

            new PatchSpec(typeof(Squad), "UpdateFormation", None, "UpdateFormation_Prefix", null, null),
            new PatchSpec(typeof(Squad), "GetInvaderAttackBuilding",
                new[] { typeof(WorldMapTile).MakeByRefType() }, "GetInvaderAttackBuilding_Prefix", null, null),
            new PatchSpec(typeof(Squad), "CheckInvaderAttackTower", None, "CheckInvaderAttackTower_Prefix", null, null),
            new PatchSpec(typeof(Squad), "GetBuildingsInRange", new[] { typeof(float), typeof(bool) }, "GetBuildingsInRange_Prefix", null, null),
            new PatchSpec(typeof(Squad), "ReinforcementLogic", None,
                "Reinforcement_Prefix", null, "Reinforcement_Finalizer"),
            new PatchSpec(typeof(Squad), "SpawnTroop", new[] { typeof(bool), typeof(bool), typeof(bool), typeof(Character) },
                "SpawnTroop_Prefix", null, null),

            new PatchSpec(typeof(Building), "PlaceBuilding", new[] { typeof(WorldMapTile), typeof(bool) }, null, "PlaceBuilding_Postfix", null),
            new PatchSpec(typeof(BuildingKeep), "PlaceBuilding", new[] { typeof(WorldMapTile), typeof(bool) }, null, "PlaceBuilding_Postfix", null),
            new PatchSpec(typeof(Building), "RepositionCharacters", None, "RepositionCharacters_Prefix", null, null),
            new PatchSpec(typeof(BuildingGate), "CloseGate", None, null, "CloseGate_Postfix", null),
            new PatchSpec(typeof(BuildingGate), "OpenGate", None, null, "OpenGate_Postfix", null),
            new PatchSpec(typeof(Turret), "GetTarget", None, "Turret_GetTarget_Prefix", null, null)
        };
    }
}
