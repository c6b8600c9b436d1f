// The example host's world, economy side: the game manager, houses, a tavern, production
// buildings with their villagers, the start of a new game or of the saved one (--load), and the
// game's save when it ends.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public sealed partial class World
{
    /// <summary>Set by --load: the world starts from the save an earlier run wrote.</summary>
    public static bool LoadSave;
    public GameManager Game;
    readonly List<Building> _houses = new List<Building>();

    partial void BuildEconomy()
    {
        if (LoadSave && !File.Exists(SaveLoad.SavePath)) throw new ArgumentException("--load: no saved game at " + SaveLoad.SavePath);
        Game = Manager<GameManager>("GameManager");
        // The game opens the world on its first frame, once every manager is awake.
        Game.loadSavedData = LoadSave;
        Town.keep.typeReference = BuildingType.KEEP;
        foreach (var b in Entities.allBuildings.ToArray())
        {
            if (b.name == "Storehouse") b.typeReference = BuildingType.STORE;
            if (b.name == "House") House(b);
        }
        House(Place<Building>("House", 0, 2));
        House(Place<Building>("House", -2, 2));
        var tavern = Place<Building>("Tavern", -1, 2);
        tavern.typeReference = BuildingType.SERVICE;
        tavern.workerData = new WorkerData { workerLogic = true, workerPrefab = new Villager { traits = { isResident = true } }, worker = new Villager() };
        var farm = (BuildingProduction)Entities.allBuildings.Find(b => b.name == "Farm");
        Job<VillagerJobGrainFarmer>(farm, ResourceType.grain, 4);
        Job<VillagerJobWoodcutter>(Entities.allBuildings.Find(b => b.name == "Lumber Mill"), ResourceType.wood, 3);
        Job<VillagerJobAppleFarmer>(Place<BuildingAppleOrchard>("Orchard", 1, -1), ResourceType.food, 3);
        Job<VillagerJobFisherman>(Place<Building>("Fishing Hut", 2, 0), ResourceType.food, 3);
        Job<VillagerJobBrewer>(Place<Building>("Brewery", -2, 0), ResourceType.ale, 3);
        Job<VillagerJobStoneMiner>(Place<Building>("Quarry", 1, -2), ResourceType.stone, 3);
        Job<VillagerJobBlacksmith>(Place<Building>("Smithy", 0, -2), ResourceType.weapons, 1);
    }

    void House(Building b)
    {
        b.typeReference = BuildingType.HOUSE;
        b.housingScript = b.gameObject.AddComponent<BuildingHousing>();
        b.housingScript.building = b;
        _houses.Add(b);
    }

    /// <summary>A production building with its worker, who lives in the next house in turn; an
    /// upgraded home delivers one more.</summary>
    void Job<T>(Building at, ResourceType what, int amount) where T : VillagerJob
    {
        at.typeReference = BuildingType.PRODUCTION;
        at.goldUpkeep = 1;
        at.workerData = new WorkerData { workerLogic = true, workerPrefab = new Villager(), worker = new Villager() };
        var body = new GameObject(at.name + " villager");
        body.SetActive(false);
        var villager = body.AddComponent<Character>();
        villager.home = _houses[Entities.allBuildings.IndexOf(at) % _houses.Count];
        var job = at.gameObject.AddComponent<T>();
        job.character = villager;
        job.workplace = at;
        job.deliveryResources = new ResourceData((what, amount));
        job.deliveryResourcesUpgraded = new ResourceData((what, amount + 1));
    }

    /// <summary>The player leaves: the game is saved, then ended.</summary>
    partial void EndEconomy()
    {
        SaveLoad.SaveGame();
        Game.EndGame();
    }
}
