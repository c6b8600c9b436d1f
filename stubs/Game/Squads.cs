// Stand-in for the game's squads (Assembly-CSharp): a squad spawns its troops, keeps its leader and
// a box formation behind it, follows its leader about the map, and thinks once a second: archers
// look for ranged targets, invaders pick the tower and the building to attack along a tile path to
// their goal and hit the buildings in range, defenders send for reinforcements.
using System.Collections.Generic;
using MapNavKit;
using UnityEngine;
using UnityEngine.AI;

public partial class SquadStats
{
    public bool onlyCountLeaderHealth;
    public float health, maxHealth, rangedDistance = 25f;
    public SquadStats Copy() { return (SquadStats)MemberwiseClone(); }
}

public class SquadTraits { public bool isRanged; }
public class SquadStatus { public bool isInCombat; }

/// <summary>The player's order to a squad.</summary>
public class SquadCommand
{
    public Vector3 movePosition;
    public Squad attackTargetRanged;
    public Character attackTarget, followTarget;
    public Object castAbility;
}

public partial class Squad : MonoBehaviour
{
    public string squadID;
    public SquadTier tier;
    public Team team;
    public bool isInvader, hasPathToTargetTower;
    public int troopCount = 4;
    public Character troopFab, leader;
    public List<Character> troops = new List<Character>();
    public SquadStats stats = new SquadStats();
    public SquadTraits traits = new SquadTraits();
    public SquadStatus status = new SquadStatus();
    public SquadCommand command = new SquadCommand();
    public Building invaderAttackGoal, invaderAttackBuilding, targetTower, targetBuilding;
    public float invaderAttackDelay;
    public WorldMapTile tile, invaderAttackTile;
    public List<Vector3> formationPositions = new List<Vector3>();
    public List<Character> availableRangedTargets = new List<Character>();
    Vector3 post;
    float formationTimer, thinkTimer, reinforceTimer;
    bool spawned;

    /// <summary>Each squad gets its own copy of the prefab's stats and traits, as Unity's copy of a
    /// prefab does.</summary>
    void Awake()
    {
        stats = stats.Copy();
        traits = new SquadTraits { isRanged = traits.isRanged };
        status = new SquadStatus();
        command = new SquadCommand();
    }

    void Start()
    {
        post = transform.position;
        if (troopFab == null || troops.Count > 0) return;
        for (int i = 0; i < troopCount; i++) SpawnTroop(false, i == 0, false, null);
        UpdateFormation();
    }

    void Update()
    {
        float dt = TimeManager.deltaTime;
        if (dt <= 0f) return;
        CleanTroops();
        if (leader == null)
        {
            if (spawned) Destroy(gameObject);
            return;
        }
        transform.position = leader.myTransform.position;
        tile = WorldMapManager.instance.GetTileAtPosition(transform.position);
        invaderAttackDelay -= dt;
        status.isInCombat = troops.Exists(c => c.status.isInCombat);
        stats.health = 0f;
        foreach (var c in troops) stats.health += c.stats.health;
        stats.maxHealth = GetMaxHealth();
        if ((formationTimer -= dt) <= 0f) { formationTimer = 0.5f; UpdateFormation(); }
        if ((thinkTimer -= dt) > 0f) return;
        thinkTimer = 1f;
        if (traits.isRanged) availableRangedTargets = EntityManager.instance.GetEnemyCharactersInRange(leader, stats.rangedDistance);
        if (isInvader) InvaderLogic();
        else if ((reinforceTimer -= 1f) <= 0f) { reinforceTimer = 10f; ReinforcementLogic(); }
    }

    /// <summary>Where the leader heads: the attack building, else the goal (invaders, once their
    /// delay is over); the player's move order, else the squad's post (defenders).</summary>
    public Vector3 GetGoalPosition()
    {
        if (!isInvader) return command.movePosition != Vector3.zero ? command.movePosition : post;
        if (invaderAttackDelay > 0f) return leader.myTransform.position;
        Building b = invaderAttackBuilding != null ? invaderAttackBuilding : invaderAttackGoal;
        if (b != null) return leader.charAI.GetBuildingAttackPosition(b);
        return invaderAttackTile != null ? invaderAttackTile.position : leader.myTransform.position;
    }

    void InvaderLogic()
    {
        if (invaderAttackDelay > 0f) return;
        if (invaderAttackGoal == null) invaderAttackGoal = InvasionManager.GetRandomAttackBuilding();
        CheckInvaderAttackTower();
        if (invaderAttackBuilding == null) invaderAttackBuilding = GetInvaderAttackBuilding(out invaderAttackTile);
        var inRange = GetBuildingsInRange(4f, true);
        targetBuilding = inRange.Find(IsValidInvaderAttackBuilding);
        foreach (var c in troops) c.charAI.targetBuilding = targetBuilding;
    }

    /// <summary>The first building worth attacking on the tile path to the goal (the target tower
    /// if there is one); attackTile is the last tile before it.</summary>
    Building GetInvaderAttackBuilding(out WorldMapTile attackTile)
    {
        attackTile = tile;
        Building goal = targetTower != null ? targetTower : invaderAttackGoal;
        if (tile == null || goal == null || goal.centerTile == null) return goal;
        foreach (var t in WorldMapManager.instance.mapNav.Path<WorldMapTile>(tile, goal.centerTile, InvaderAttackBuildingCallback))
        {
            if (t.building != null && IsValidInvaderAttackBuilding(t.building) && HasPathToBuilding(t.building, false)) return t.building;
            attackTile = t;
        }
        return goal;
    }

    /// <summary>Step cost for the invaders' tile path: walls 10, gates 5, open ground 1.</summary>
    float InvaderAttackBuildingCallback(MapNavNode fromNode, MapNavNode toNode)
    {
        var t = toNode as WorldMapTile;
        if (t == null || t.isWater || t.hasCliff) return 0f;
        var b = t.building;
        if (b == null || b.status.isDestroyed || !b.isWall) return 1f;
        return b.typeReference == BuildingType.GATE ? 5f : 10f;
    }

    bool IsValidInvaderAttackBuilding(Building b)
    {
        return b != null && b.status.placed && !b.status.isDestroyed && !b.isTrap && b.team != team;
    }

    bool HasPathToBuilding(Building b, bool fromSquad)
    {
        Vector3 from = fromSquad || leader == null ? transform.position : leader.myTransform.position;
        return CharacterAI.GetPathDistance(from, leader.charAI.GetBuildingAttackPosition(b), leader.navAgent) >= 0f;
    }

    /// <summary>Nothing but the building itself stands between the leader and the position.</summary>
    bool HasLineOfSight(Vector3 position)
    {
        NavMeshHit hit;
        return !NavMesh.Raycast(leader.myTransform.position, position, out hit, NavMesh.AllAreas) || Vector3.Distance(hit.position, position) <= 3f;
    }

    /// <summary>Takes the nearest tower whose turret reaches the squad and that lies within 15
    /// tiles, and re-picks the attack building for it.</summary>
    void CheckInvaderAttackTower()
    {
        if (targetTower != null || tile == null) return;
        BuildingTower best = null;
        foreach (var b in EntityManager.instance.GetAllTowers())
        {
            var bt = b.GetComponent<BuildingTower>();
            if (bt == null || bt.turret == null || Vector3.Distance(transform.position, bt.transform.position) > bt.turret.range.y) continue;
            bt.weight = WorldMapManager.instance.mapNav.Path<WorldMapTile>(tile, bt.centerTile, InvaderAttackBuildingCallback).Count;
            if (bt.weight <= 0f || bt.weight > 15f) continue;
            if (best == null || bt.weight < best.weight) best = bt;
        }
        if (best == null) return;
        targetTower = best;
        hasPathToTargetTower = HasPathToBuilding(best, false);
        invaderAttackBuilding = GetInvaderAttackBuilding(out invaderAttackTile);
        targetBuilding = null;
    }

    /// <summary>The buildings within range of the squad, nearest first.</summary>
    List<Building> GetBuildingsInRange(float range, bool needLineOfSight)
    {
        var list = EntityManager.instance.allBuildings.FindAll(b => b != null && !b.isTrap
            && Vector3.Distance(transform.position, b.centerPosition) <= range + b.footprint
            && (!needLineOfSight || HasLineOfSight(b.centerPosition)));
        list.Sort((a, b) => Vector3.Distance(transform.position, a.centerPosition).CompareTo(Vector3.Distance(transform.position, b.centerPosition)));
        return list;
    }

    /// <summary>Replaces one fallen troop.</summary>
    void ReinforcementLogic()
    {
        if (troops.Count < troopCount) SpawnTroop(true, false, true, null);
    }

    /// <summary>A new troop at the squad (atSlot: then put on its formation slot).</summary>
    Character SpawnTroop(bool updateFormation, bool captain, bool atSlot, Character charFab)
    {
        int i = troops.Count;
        Vector3 p = transform.position + new Vector3((i % 2) * 1.5f, 0f, (i / 2) * 1.5f);
        Character c = Instantiate(charFab != null ? charFab : troopFab, p, transform.rotation);
        AssignTroop(c);
        c.InitDifficultyHealth();
        c.stats.health = c.stats.maxHealth;
        c.traits.isCaptain = captain;
        if (updateFormation) UpdateFormation();
        if (atSlot) c.charAI.WarpToPosition(c.charAI.GetFormationPosition());
        return c;
    }

    public void AssignTroop(Character c)
    {
        c.squad = this;
        c.team = team;
        troops.Add(c);
        spawned = true;
        if (leader == null) { leader = c; c.isSquadLeader = true; }
    }

    /// <summary>Drops the fallen; a new leader (the captain, else the first) when the old one fell.</summary>
    void CleanTroops()
    {
        troops.RemoveAll(c => c == null || !c.status.isAlive);
        if (leader != null && leader.status.isAlive) return;
        leader = troops.Count > 0 ? troops.Find(c => c.traits.isCaptain) ?? troops[0] : null;
        if (leader != null) leader.isSquadLeader = true;
    }

    /// <summary>A box behind the leader, then the leader's own position.</summary>
    public void UpdateFormation()
    {
        CleanTroops();
        formationPositions.Clear();
        if (leader == null) return;
        int perRow = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(troops.Count)));
        float spacing = leader.characterRadius + 1f;
        Transform tr = leader.myTransform;
        for (int i = 0; i < troops.Count; i++)
            formationPositions.Add(tr.position + tr.right * ((i % perRow - (perRow - 1) / 2f) * spacing) - tr.forward * (i / perRow * spacing));
        formationPositions.Add(tr.position);
    }

    /// <summary>The leader's max health, or the troops' health as the prefab gives it (before
    /// difficulty).</summary>
    public float GetMaxHealth()
    {
        if (stats.onlyCountLeaderHealth && leader != null) return leader.stats.maxHealth;
        float sum = 0f;
        foreach (var m in troops) if (m != null) sum += troopFab.stats.maxHealth;
        return sum;
    }
}

public partial class EntityManager
{
    public List<Building> GetAllTowers() { return allBuildings.FindAll(b => b != null && b.isTower); }

    /// <summary>The foes within range of the character (to their edge), in roster order.</summary>
    public List<Character> GetEnemyCharactersInRange(Character character, float range)
    {
        var list = new List<Character>();
        foreach (var c in allCharacters)
            if (c != null && Character.IsEnemyTeam(character.team, c.team) && character.DistanceFromCharacter(c) <= range) list.Add(c);
        return list;
    }
}

public partial class TimeManager { public float timeScale = 1f; }
