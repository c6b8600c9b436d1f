// The example host's world: the game's managers, a hex map with border tiles, the town (a keep,
// walls with a gate, a tower, houses, a storehouse, production buildings), two player squads and
// the invaders' squad prefabs.
using System.Collections.Generic;
using UnityEngine;

public sealed partial class World
{
    public const int MapRadius = 12;
    public InvasionManager Invasion;
    public EntityManager Entities;
    public WorldMapManager Map;
    public TownManager Town;
    public readonly List<Squad> PlayerSquads = new List<Squad>();

    static T Manager<T>(string name) where T : Component { return new GameObject(name).AddComponent<T>(); }

    public static World Build()
    {
        var w = new World();
        Manager<TimeManager>("TimeManager");
        w.Entities = Manager<EntityManager>("EntityManager");
        w.Map = Manager<WorldMapManager>("WorldMapManager");
        w.BuildMap();
        var global = Manager<Global>("Global");
        global.characters = Roster();
        Manager<Minimap>("Minimap");
        Manager<GUIInvasionStatusPanel>("GUIInvasionStatusPanel");
        w.Town = Manager<TownManager>("TownManager");
        w.BuildTown();
        w.BuildBattle();
        w.BuildEconomy();
        w.Invasion = Manager<InvasionManager>("InvasionManager");
        w.Invasion.waveDelay = 30f;
        w.Invasion.bossWaveDelay = 40f;
        w.BuildWaves();
        return w;
    }

    void BuildMap()
    {
        Map.origin = MapRadius;
        Map.centre = new Vector3(96f, 0f, 48f);
        for (int q = -MapRadius; q <= MapRadius; q++)
            for (int r = Mathf.Max(-MapRadius, -q - MapRadius); r <= Mathf.Min(MapRadius, -q + MapRadius); r++)
            {
                int ring = (Mathf.Abs(q) + Mathf.Abs(r) + Mathf.Abs(-q - r)) / 2;
                var t = new WorldMapTile { q = q + MapRadius, r = r + MapRadius, position = Map.TileToWorld(q + MapRadius, r + MapRadius) };
                t.isBorderTile = ring == MapRadius;
                t.territory = ring <= 4;
                t.hasRoad = r == 0;
                t.isWater = q == MapRadius / 2 && r > 2;
                Map.tiles[(t.q, t.r)] = t;
                if (t.isBorderTile) Map.entranceData.borderTiles.Add(t);
            }
    }

    public T Place<T>(string name, int q, int r) where T : Building
    {
        var go = new GameObject(name);
        go.layer = LayerMask.NameToLayer("Building");
        var tile = Map.tiles[(q + MapRadius, r + MapRadius)];
        var b = go.AddComponent<T>();
        b.PlaceBuilding(tile, false);
        Entities.allBuildings.Add(b);
        return b;
    }

    void BuildTown()
    {
        Town.keep = Place<BuildingKeep>("Keep", 0, 0);
        Town.keep.maxHealth = Town.keep.health = 3000f;
        foreach (var (q, r) in new[] { (3, -3), (3, 0), (0, 3), (-3, 3), (-3, 0) })
        {
            var wall = Place<Building>("Wall", q, r);
            wall.isWall = true;
            wall.typeReference = BuildingType.WALL;
        }
        Place<BuildingGate>("Gate", 0, -3).isWall = true;
        Place<BuildingTower>("Tower", 2, -1).isTower = true;
        Place<Building>("House", -1, 1);
        Place<Building>("House", 1, 1);
        Place<Building>("Storehouse", -1, -1);
        Place<BuildingGrainField>("Farm", -2, 1);
        Place<Building>("Lumber Mill", 2, -2);
        for (int i = 0; i < 2; i++)
        {
            Squad s = Object.Instantiate(Prefab("Guard", SquadTier.Advanced, 6, 200f, 30f), new Vector3(i * 6f - 3f, 0f, 4f), Quaternion.identity);
            s.team = Team.Defenders;
            Entities.allSquads.Add(s);
            PlayerSquads.Add(s);
        }
    }

    /// <summary>A prefab sleeps: it is never updated, only copied.</summary>
    static Squad Prefab(string id, SquadTier tier, int troops, float health, float damage)
    {
        var troop = new GameObject(id + " troop");
        troop.SetActive(false);
        var c = troop.AddComponent<Character>();
        c.stats.maxHealth = health;
        c.stats.damage = damage;
        c.traits.isBoss = tier == SquadTier.Boss;
        var go = new GameObject(id);
        go.SetActive(false);
        var s = go.AddComponent<Squad>();
        s.squadID = id;
        s.tier = tier;
        s.troopCount = troops;
        s.troopFab = c;
        return s;
    }

    static GlobalCharacters Roster()
    {
        var g = new GlobalCharacters();
        g.squadPrefabs.Add(Prefab("Raiders", SquadTier.Basic, 4, 60f, 6f));
        g.squadPrefabs.Add(Prefab("Spearmen", SquadTier.Basic, 4, 80f, 5f));
        g.squadPrefabs.Add(Prefab("Swordsmen", SquadTier.Advanced, 4, 120f, 8f));
        g.squadPrefabs.Add(Prefab("Knights", SquadTier.Elite, 3, 200f, 12f));
        g.squadPrefabs.Add(Prefab("Ram", SquadTier.Siege, 1, 400f, 25f));
        g.bossSquadPrefabs.Add(Prefab("Warlord", SquadTier.Boss, 1, 900f, 30f));
        g.bossSquadPrefabs.Add(Prefab("Giant", SquadTier.Boss, 1, 1200f, 25f));
        return g;
    }

    // What the other sides of the game add to the world (World.*.cs).
    partial void BuildBattle();
    partial void BuildEconomy();
    partial void BuildWaves();
    partial void EndEconomy();
    partial void EndBattle();

    /// <summary>Ends the game, as the player quitting to the menu.</summary>
    public void EndGame()
    {
        EndEconomy();
        EndBattle();
        Debug.Log("[Game] Game over at wave " + Invasion.currentWave + ".");
    }
}
