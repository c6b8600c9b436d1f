// Stand-in for the game's own assembly (Assembly-CSharp), the economy side: resources and the
// town's treasury, the game's start and end, saving and loading, houses, villagers' jobs at
// production buildings, the building queue and two bits of the game's UI. Plain vanilla work:
// the town computes its stats and accrues gold, villagers work and deliver into the stores,
// people live in houses.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public enum ResourceType { none, gold, wood, stone, iron, food, grain, flour, skins, hops, ale, weapons, lightArmour, heavyArmour }

/// <summary>An amount of each resource: a town's stores, a delivery or a cost.</summary>
public class ResourceData
{
    public float gold;
    public int[] amounts = new int[14];

    public ResourceData(params (ResourceType, int)[] items) { foreach (var (t, n) in items) AddResource(t, n); }

    public int GetResourceAmount(ResourceType t) { return t == ResourceType.gold ? (int)gold : amounts[(int)t]; }

    public void AddResource(ResourceType t, int amount)
    {
        if (t == ResourceType.gold) gold += amount; else amounts[(int)t] += amount;
    }

    public void AddResourceData(ResourceData d, int sign)
    {
        for (int i = 1; i < amounts.Length; i++) AddResource((ResourceType)i, sign * d.GetResourceAmount((ResourceType)i));
    }

    /// <summary>True when these stores cover the cost (gold left out when ignoreGold).</summary>
    public bool HasResourceData(ResourceData cost, bool ignoreGold)
    {
        for (int i = 1; i < amounts.Length; i++)
        {
            var t = (ResourceType)i;
            if (ignoreGold && t == ResourceType.gold) continue;
            if (GetResourceAmount(t) < cost.GetResourceAmount(t)) return false;
        }
        return true;
    }
}

/// <summary>The town's gold figures, per day: tax, upkeeps and their net.</summary>
public class TownStats
{
    public int goldIncome, goldTax, goldUpkeepBuilding, goldUpkeepMilitary;
}

public partial class TownManager
{
    public ResourceData resources;
    public TownStats stats = new TownStats();
    public int taxPerPerson = 2, upkeepPerSquad = 3;
    float _statsTimer;

    /// <summary>A new game's stores.</summary>
    public void Reset()
    {
        resources = new ResourceData((ResourceType.wood, 60), (ResourceType.stone, 40), (ResourceType.food, 60), (ResourceType.ale, 20));
        resources.gold = 300f;
        stats = new TownStats();
    }

    void Update()
    {
        if (resources == null || TimeManager.deltaTime <= 0f) return;
        _statsTimer -= TimeManager.deltaTime;
        if (_statsTimer <= 0f) { _statsTimer = 1f; UpdateGold(); }
        GoldLogic();
    }

    /// <summary>Tax from the people housed, upkeep of the buildings and the player's squads.</summary>
    public void UpdateGold()
    {
        int tax = 0, upkeep = 0, military = 0;
        foreach (var b in EntityManager.instance.allBuildings)
        {
            if (b == null || !b.status.placed) continue;
            if (b.housingScript != null) tax += b.housingScript.population * taxPerPerson;
            upkeep += b.goldUpkeep;
        }
        foreach (var s in EntityManager.instance.allSquads)
            if (s != null && s.team == Team.Defenders && !s.isInvader) military += upkeepPerSquad;
        stats.goldTax = tax;
        stats.goldUpkeepBuilding = upkeep;
        stats.goldUpkeepMilitary = military;
        stats.goldIncome = tax - upkeep - military;
    }

    /// <summary>The treasury accrues 5% of the daily income per second of game time.</summary>
    void GoldLogic()
    {
        resources.gold = Mathf.Clamp(resources.gold + stats.goldIncome * 0.05f * TimeManager.deltaTime, -500f, 999999f);
    }
}

/// <summary>The game's state: a world in progress, loading, or stopped.</summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public bool gameInProgress, gameStopped, battleTesterMode, isLoading, loadSavedData;

    void Awake() { instance = this; }
    void Start() { StartGame(loadSavedData); }

    /// <summary>Opens a world: a new town, or the current save slot's; the invasion starts at
    /// wave 0, and a new game's first countdown is set as every later one, by EndAttack.</summary>
    public void StartGame(bool load)
    {
        isLoading = true;
        loadSavedData = load;
        TownManager.instance.Reset();
        InvasionManager.instance.Reset();
        if (load) SaveLoad.LoadGame();
        else InvasionManager.instance.EndAttack();
        isLoading = false;
        gameInProgress = true;
    }

    public void EndGame()
    {
        gameInProgress = false;
        Debug.Log("[Game] Game ended.");
    }
}

/// <summary>The save slots: the town's stores, the wave and each house's level, as text.</summary>
public static class SaveLoad
{
    public static int currentSlot = 1;
    public static string SavePath { get { return Path.Combine(Application.persistentDataPath, "slot" + currentSlot + ".sav"); } }

    public static void SaveGame()
    {
        var inv = CultureInfo.InvariantCulture;
        var lines = new List<string> { "wave=" + InvasionManager.instance.currentWave, "gold=" + TownManager.instance.resources.gold.ToString("R", inv) };
        for (int i = 2; i < 14; i++) lines.Add((ResourceType)i + "=" + TownManager.instance.resources.amounts[i]);
        foreach (var b in EntityManager.instance.allBuildings)
            if (b != null && b.housingScript != null) lines.Add("house=" + b.housingScript.currentHousingLevel);
        File.WriteAllLines(SavePath, lines);
        Debug.Log("[Game] Saved to slot " + currentSlot + ".");
    }

    public static void LoadGame()
    {
        var res = TownManager.instance.resources;
        var houses = EntityManager.instance.allBuildings.FindAll(b => b != null && b.housingScript != null);
        int h = 0;
        foreach (var line in File.ReadAllLines(SavePath))
        {
            var kv = line.Split('=');
            if (kv[0] == "wave") InvasionManager.instance.currentWave = int.Parse(kv[1]);
            else if (kv[0] == "gold") res.gold = float.Parse(kv[1], CultureInfo.InvariantCulture);
            else if (kv[0] == "house") { if (h < houses.Count) houses[h++].housingScript.SetLevel(int.Parse(kv[1])); }
            else res.amounts[(int)System.Enum.Parse<ResourceType>(kv[0])] = int.Parse(kv[1]);
        }
        Debug.Log("[Game] Loaded slot " + currentSlot + ".");
    }

    public static void DeleteCurrentGame()
    {
        File.Delete(SavePath);
    }
}

public partial class BuildingStatus { public bool isDisabled; }
public class UpgradeData { public bool isUpgraded; }
public class VillagerTraits { public bool isResident; }
public class VillagerStatus { public bool isAlive = true; }
/// <summary>A villager as a building's worker slot knows it.</summary>
public class Villager { public VillagerTraits traits = new VillagerTraits(); public VillagerStatus status = new VillagerStatus(); }
/// <summary>A building's worker slot: whether it takes one, of what kind, and who holds it.</summary>
public class WorkerData { public bool workerLogic; public Villager workerPrefab, worker; }

public partial class Building
{
    public WorkerData workerData;
    public BuildingHousing housingScript;
    public UpgradeData upgradeData = new UpgradeData();
    public int goldUpkeep;
}

public partial class Character
{
    public Building home;
}

/// <summary>One level of a house: how many live there, and whether and for what it upgrades.</summary>
public class HousingLevelData
{
    public int capacity;
    public bool canUpgrade;
    public ResourceData upgradeCost;
}

/// <summary>A house: people move in up to its level's room, one every few seconds; it reaches the
/// services (SERVICE buildings) within range.</summary>
public class BuildingHousing : MonoBehaviour
{
    public Building building;
    public int population, currentHousingLevel;
    public float serviceRange = 15f;
    public List<Building> accessedServices = new List<Building>();
    public List<HousingLevelData> levels = new List<HousingLevelData>
    {
        new HousingLevelData { capacity = 4, canUpgrade = true, upgradeCost = new ResourceData((ResourceType.wood, 20), (ResourceType.stone, 10)) },
        new HousingLevelData { capacity = 8, canUpgrade = true, upgradeCost = new ResourceData((ResourceType.wood, 30), (ResourceType.stone, 30)) },
        new HousingLevelData { capacity = 12 },
    };
    float _timer;

    public HousingLevelData currentHousingLevelData { get { return levels[currentHousingLevel]; } }

    void Update()
    {
        _timer -= TimeManager.deltaTime;
        if (_timer > 0f) return;
        _timer = 5f;
        if (population < currentHousingLevelData.capacity) population++;
        accessedServices = EntityManager.instance.allBuildings.FindAll(b => b != null && b.typeReference == BuildingType.SERVICE
            && Vector3.Distance(b.transform.position, transform.position) <= serviceRange);
    }

    /// <summary>Pays the cost from the town's stores unless free, and moves up one level.</summary>
    public void DoUpgrade(bool free)
    {
        var level = currentHousingLevelData;
        if (!level.canUpgrade) return;
        var res = TownManager.instance.resources;
        if (!free)
        {
            if (!res.HasResourceData(level.upgradeCost, false)) return;
            res.AddResourceData(level.upgradeCost, -1);
        }
        SetLevel(currentHousingLevel + 1);
    }

    public void SetLevel(int level)
    {
        currentHousingLevel = level;
        building.upgradeData.isUpgraded = level > 0;
    }
}

/// <summary>The building queue: a queued task pays its cost from the stores.</summary>
public class BuildingTask
{
    public static readonly List<BuildingTask> queue = new List<BuildingTask>();
    public ResourceData cost = new ResourceData();

    public void QueueTask()
    {
        TownManager.instance.resources.AddResourceData(cost, -1);
        queue.Add(this);
    }
}

public static class GUIMessageLog
{
    public static void Message(string text, Vector3 position, Color color) { Debug.Log("[Game] Message: " + text); }
}

/// <summary>The floating "+N" over the stores or a building; nothing is drawn.</summary>
public static class GUIResourceDepositIndicator
{
    public static void SpawnIndicator(ResourceType type, int amount, Building building, Vector3 offset) { }
}
