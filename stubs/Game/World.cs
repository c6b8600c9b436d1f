// Stand-in for the game's own assembly (Assembly-CSharp), continued: the map of hex tiles, the
// buildings, squads and characters, and the plainest fight between them.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One hex of the map (axial q, r).</summary>
public partial class WorldMapTile
{
    public int q, r;
    public Vector3 position;
    public bool isBorderTile, hasRoad, hasCliff, isWater, neutralZone, territory;
    public Building building;
}

public class EntranceData
{
    public List<WorldMapTile> borderTiles = new List<WorldMapTile>();
    public WorldMapTile RandomBorderTile() { return borderTiles.Count > 0 ? borderTiles[Random.Range(0, borderTiles.Count)] : null; }
}

public partial class WorldMapManager : MonoBehaviour
{
    public static WorldMapManager instance;
    public float tileSize = 4f;
    public EntranceData entranceData = new EntranceData();
    public Dictionary<(int, int), WorldMapTile> tiles = new Dictionary<(int, int), WorldMapTile>();

    void Awake() { instance = this; }

    /// <summary>Pointy hexes: axial (q, r) to the world plane and back.</summary>
    public Vector3 TileToWorld(int q, int r) { return new Vector3(tileSize * Mathf.Sqrt(3f) * (q + r / 2f), 0f, tileSize * 1.5f * r); }

    public WorldMapTile GetTileAtPosition(Vector3 pos)
    {
        float fr = pos.z / (tileSize * 1.5f);
        float fq = pos.x / (tileSize * Mathf.Sqrt(3f)) - fr / 2f;
        // Cube rounding.
        float fs = -fq - fr;
        int q = Mathf.RoundToInt(fq), r = Mathf.RoundToInt(fr), s = Mathf.RoundToInt(fs);
        float dq = Mathf.Abs(q - fq), dr = Mathf.Abs(r - fr), ds = Mathf.Abs(s - fs);
        if (dq > dr && dq > ds) q = -r - s; else if (dr > ds) r = -q - s;
        WorldMapTile t;
        return tiles.TryGetValue((q, r), out t) ? t : null;
    }

    public List<WorldMapTile> GetTilesAroundSimple(WorldMapTile tile, int radius, bool includeCenter)
    {
        var list = new List<WorldMapTile>();
        if (tile == null) return list;
        for (int dq = -radius; dq <= radius; dq++)
            for (int dr = Mathf.Max(-radius, -dq - radius); dr <= Mathf.Min(radius, -dq + radius); dr++)
            {
                if (dq == 0 && dr == 0 && !includeCenter) continue;
                WorldMapTile t;
                if (tiles.TryGetValue((tile.q + dq, tile.r + dr), out t)) list.Add(t);
            }
        return list;
    }
}

public partial class Building : MonoBehaviour
{
    public bool isWall, isTrap, isTower;
    public float health = 500f, maxHealth = 500f;
    public Team team = Team.Defenders;
    public WorldMapTile tile;

    public void TakeDamage(float amount)
    {
        health -= amount;
        if (health <= 0f) { Debug.Log("[Game] " + name + " destroyed."); Destroy(gameObject); }
    }
}

public class CharacterTraits { public bool isBoss; }
public class CharacterStats { public float maxHealth = 100f, damage = 10f, range = 2f, speed = 3f, sight = 20f; }
public class SquadStats { public bool onlyCountLeaderHealth; }

public partial class Character : MonoBehaviour
{
    public Team team;
    public Squad squad;
    public Object neutralCamp;
    public CharacterTraits traits = new CharacterTraits();
    public CharacterStats stats = new CharacterStats();
    public float health = 100f;
    public bool isDead;

    /// <summary>Sets max health by difficulty for the invaders, then fills health.</summary>
    public void InitDifficultyHealth()
    {
        var im = InvasionManager.instance;
        if (team == Team.Enemy && im != null && !traits.isBoss)
        {
            if (im.difficulty == DifficultyLevel.Easy) stats.maxHealth = Mathf.CeilToInt(stats.maxHealth * 0.8f);
            if (im.difficulty == DifficultyLevel.Brutal) stats.maxHealth = Mathf.CeilToInt(stats.maxHealth * 1.5f);
        }
        health = stats.maxHealth;
    }

    public void PlayBossEntranceSound() { Debug.Log("[Game] Boss entrance sound: " + name); }

    /// <summary>Fights the nearest foe in sight; an invader with no foe near marches on its goal
    /// once its squad's attack delay has run out; a defender holds by its squad.</summary>
    void Update()
    {
        float dt = TimeManager.deltaTime;
        if (dt <= 0f || isDead) return;
        Character foe = null;
        float best = stats.sight;
        foreach (var c in EntityManager.instance.allCharacters)
        {
            if (c == null || c.isDead || c.team == team) continue;
            float d = Vector3.Distance(c.transform.position, transform.position);
            if (d < best) { best = d; foe = c; }
        }
        if (foe != null) { Engage(foe.transform.position, dt, () => foe.TakeDamage(stats.damage * dt)); return; }
        if (squad == null) return;
        if (squad.isInvader && squad.invaderAttackDelay <= 0f)
        {
            if (squad.invaderAttackGoal == null) squad.invaderAttackGoal = InvasionManager.GetRandomAttackBuilding();
            Building goal = squad.invaderAttackGoal;
            if (goal != null) Engage(goal.transform.position, dt, () => goal.TakeDamage(stats.damage * dt));
        }
        else if (!squad.isInvader) MoveTowards(squad.transform.position, dt);
    }

    void Engage(Vector3 at, float dt, System.Action hit)
    {
        if (Vector3.Distance(at, transform.position) > stats.range) MoveTowards(at, dt);
        else hit();
    }

    void MoveTowards(Vector3 at, float dt)
    {
        transform.position = Vector3.MoveTowards(transform.position, at, stats.speed * dt);
    }

    public void TakeDamage(float amount)
    {
        if (isDead) return;
        health -= amount;
        if (health <= 0f) { isDead = true; Destroy(gameObject); }
    }
}

/// <summary>A squad spawns its troops from troopFab when it starts, and fights until its troops are
/// gone.</summary>
public partial class Squad : MonoBehaviour
{
    public string squadID;
    public SquadTier tier;
    public Team team;
    public bool isInvader;
    public int troopCount = 4;
    public Character troopFab, leader;
    public List<Character> members = new List<Character>();
    public SquadStats stats = new SquadStats();
    public Building invaderAttackGoal;
    public float invaderAttackDelay;

    void Start()
    {
        if (troopFab == null || members.Count > 0) return;
        for (int i = 0; i < troopCount; i++)
        {
            Vector3 p = transform.position + new Vector3((i % 2) * 1.5f, 0f, (i / 2) * 1.5f);
            Character c = Instantiate(troopFab, p, transform.rotation);
            c.team = team;
            c.squad = this;
            c.InitDifficultyHealth();
            members.Add(c);
            EntityManager.instance.allCharacters.Add(c);
        }
        leader = members[0];
    }

    public float GetMaxHealth()
    {
        if (stats.onlyCountLeaderHealth && leader != null) return leader.stats.maxHealth;
        float sum = 0f;
        foreach (var m in members) if (m != null) sum += m.stats.maxHealth;
        return sum;
    }

    void Update()
    {
        members.RemoveAll(m => m == null);
        if (leader != null || members.Count > 0) invaderAttackDelay -= TimeManager.deltaTime;
        else if (!ReferenceEquals(leader, null)) Destroy(gameObject);
    }
}
