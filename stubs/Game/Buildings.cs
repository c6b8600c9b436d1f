// Stand-in for the game's buildings (Assembly-CSharp): placing a building on a tile carves its
// footprint out of the walk mesh and puts the units standing there back on the mesh; a gate opens
// and closes; a tower's turret picks a foe in range and shoots arrows at it.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public enum BuildingType { BUILDING, WALL, GATE, KEEP, STORE, HOUSE, PRODUCTION, SERVICE }

public partial class BuildingStatus { public bool placed, isDestroyed, craftingReady; }

public partial class Building : MonoBehaviour
{
    public bool isWall, isTrap, isTower;
    public float health = 500f, maxHealth = 500f;
    public Team team = Team.Defenders;
    public BuildingType typeReference;
    public BuildingStatus status = new BuildingStatus();
    public WorldMapTile tile, centerTile;
    public List<WorldMapTile> occupyingTiles = new List<WorldMapTile>();
    public Vector3 centerPosition, entrancePosition;
    /// <summary>Radius of the hole the building cuts into the walk mesh.</summary>
    public float footprint = 2.5f;
    protected NavMeshObstacle obstacle;

    public virtual void PlaceBuilding(WorldMapTile newTile, bool fromSave)
    {
        tile = centerTile = newTile;
        occupyingTiles.Clear();
        occupyingTiles.Add(newTile);
        newTile.building = this;
        transform.position = centerPosition = entrancePosition = newTile.position;
        status.placed = true;
        obstacle = gameObject.AddComponent<NavMeshObstacle>();
        obstacle.radius = footprint;
        obstacle.carving = !status.craftingReady || !(this is BuildingGate);
        RepositionCharacters();
    }

    /// <summary>Puts each unit left inside the footprint back on the walk mesh.</summary>
    public void RepositionCharacters()
    {
        if (EntityManager.instance == null) return;
        foreach (var c in EntityManager.instance.allCharacters.ToArray())
            if (c != null && c.charAI != null && Vector3.Distance(c.myTransform.position, centerPosition) < footprint)
                c.charAI.WarpToNavMesh();
    }

    public void TakeDamage(float amount)
    {
        if (status.isDestroyed) return;
        health -= amount;
        if (health > 0f) return;
        status.isDestroyed = true;
        if (centerTile != null && centerTile.building == this) centerTile.building = null;
        Debug.Log("[Game] " + name + " destroyed.");
        Destroy(gameObject);
    }
}

public class BuildingKeep : Building
{
    /// <summary>The keep's door is on its front side.</summary>
    public override void PlaceBuilding(WorldMapTile newTile, bool fromSave)
    {
        base.PlaceBuilding(newTile, fromSave);
        entrancePosition = centerPosition + transform.forward * (footprint + 1f);
    }
}

/// <summary>An open gate (craftingReady) lets units through; a closed one is a wall.</summary>
public class BuildingGate : Building
{
    void Awake() { isWall = true; typeReference = BuildingType.GATE; status.craftingReady = true; }

    public void CloseGate()
    {
        status.craftingReady = false;
        if (obstacle != null) obstacle.carving = true;
        Debug.Log("[Game] " + name + " closes.");
    }

    public void OpenGate()
    {
        status.craftingReady = true;
        if (obstacle != null) obstacle.carving = false;
        Debug.Log("[Game] " + name + " opens.");
    }
}

public class BuildingTower : Building
{
    public Turret turret;
    public float weight;

    void Awake()
    {
        isTower = true;
        turret = gameObject.AddComponent<Turret>();
    }
}

/// <summary>Looks for a target each second (range.x to range.y), shoots one arrow each reload.</summary>
public class Turret : MonoBehaviour
{
    public Vector2 range = new Vector2(0f, 24f);
    public Character target;
    public Team team = Team.Defenders;
    public float damage = 15f, reload = 1.5f;
    float _retarget, _cooldown;

    void Update()
    {
        float dt = TimeManager.deltaTime;
        if (dt <= 0f) return;
        if ((_retarget -= dt) <= 0f || !isValidTarget(target))
        {
            _retarget = 1f;
            target = GetTarget();
        }
        if ((_cooldown -= dt) > 0f || !isValidTarget(target)) return;
        _cooldown = reload;
        Projectile.Shoot(transform.position, target, damage);
    }

    /// <summary>A random foe in range.</summary>
    public Character GetTarget()
    {
        var pool = EntityManager.instance.allCharacters.FindAll(isValidTarget);
        return pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : null;
    }

    bool isValidTarget(Character c)
    {
        if (c == null || !c.status.isAlive || !Character.IsEnemyTeam(team, c.team)) return false;
        float d = Vector3.Distance(c.myTransform.position, transform.position);
        return d >= range.x && d <= range.y;
    }
}
