// Stand-in for the game's own assembly (Assembly-CSharp), the production side: villagers' jobs and
// the buildings whose own work (growing, milling, baking, smelting) runs by game time. Each job's
// steps are its *Logic methods, each adding TimeManager.deltaTime to its work; the last step done
// delivers into the town's stores. The villager's body sleeps: the job does its work at the
// workplace.
using System;
using UnityEngine;

public partial class VillagerJob : MonoBehaviour
{
    public Character character;
    public Building workplace;
    public ResourceData deliveryResources = new ResourceData(), deliveryResourcesUpgraded = new ResourceData();
    protected Action[] steps;
    protected int step;
    protected float work;

    void Update()
    {
        if (TimeManager.deltaTime <= 0f || steps == null) return;
        // A field or orchard must be ripe (a mill or bakery done) before its worker starts.
        var p = workplace as BuildingProduction;
        if (step == 0 && p != null && !p.ready) return;
        steps[step]();
    }

    /// <summary>Ends the step once its seconds of work are in; after the last, delivers.</summary>
    protected void Done(float seconds)
    {
        if (work < seconds) return;
        work = 0f;
        if (++step < steps.Length) return;
        step = 0;
        if (workplace is BuildingProduction p) p.Take();
        DeliverResources(workplace);
    }

    /// <summary>Adds the delivery (the upgraded one from an upgraded home) to the town's stores.</summary>
    public void DeliverResources(Building building)
    {
        bool up = character != null && character.home != null && character.home.upgradeData.isUpgraded;
        TownManager.instance.resources.AddResourceData(up ? deliveryResourcesUpgraded : deliveryResources, 1);
    }
}

/// <summary>A building with work of its own that runs until it is ready for its worker.</summary>
public class BuildingProduction : Building
{
    public float readySeconds = 8f;
    protected float progress;
    public bool ready { get { return progress >= readySeconds; } }
    public void Take() { progress = 0f; }
}

public class BuildingAppleOrchard : BuildingProduction { void Update() { GrowthLogic(); } void GrowthLogic() { if (!ready) progress += TimeManager.deltaTime; } }
public class BuildingBakery : BuildingProduction { void Update() { BakeBreadLogic(); } void BakeBreadLogic() { if (!ready) progress += TimeManager.deltaTime; } }
public class BuildingFlourMill : BuildingProduction { void Update() { MillingLogic(); } void MillingLogic() { if (!ready) progress += TimeManager.deltaTime; } }
public class BuildingGrainField : BuildingProduction { void Update() { GrowthLogic(); } void GrowthLogic() { if (!ready) progress += TimeManager.deltaTime; } }
public class BuildingIronMine : BuildingProduction { void Update() { SmeltingLogic(); } void SmeltingLogic() { if (!ready) progress += TimeManager.deltaTime; } }

public class VillagerJobAppleFarmer : VillagerJob
{
    void Awake() { steps = new Action[] { HarvestLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(4f); }
}

public class VillagerJobBaker : VillagerJob
{
    void Awake() { steps = new Action[] { PrepareBreadLogic }; }
    void PrepareBreadLogic() { work += TimeManager.deltaTime; Done(5f); }
}

public class VillagerJobBlacksmith : VillagerJob
{
    void Awake() { steps = new Action[] { CraftLogic }; }
    void CraftLogic() { work += TimeManager.deltaTime; Done(12f); }
}

public class VillagerJobBrewer : VillagerJob
{
    void Awake() { steps = new Action[] { BrewLogic }; }
    void BrewLogic() { work += TimeManager.deltaTime; Done(10f); }
}

public class VillagerJobFisherman : VillagerJob
{
    void Awake() { steps = new Action[] { HarvestLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(8f); }
}

public class VillagerJobGrainFarmer : VillagerJob
{
    void Awake() { steps = new Action[] { HarvestLogic, SeedLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(4f); }
    void SeedLogic() { work += TimeManager.deltaTime; Done(3f); }
}

public class VillagerJobHopsFarmer : VillagerJob
{
    void Awake() { steps = new Action[] { PlantLogic, HarvestLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(5f); }
    void PlantLogic() { work += TimeManager.deltaTime; Done(5f); }
}

public class VillagerJobIronMiner : VillagerJob
{
    void Awake() { steps = new Action[] { HarvestLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(6f); }
}

public class VillagerJobPigFarmer : VillagerJob
{
    void Awake() { steps = new Action[] { ProcessLogic }; }
    void ProcessLogic() { work += TimeManager.deltaTime; Done(10f); }
}

public class VillagerJobStoneMiner : VillagerJob
{
    void Awake() { steps = new Action[] { HarvestLogic, ChiselLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(6f); }
    void ChiselLogic() { work += TimeManager.deltaTime; Done(4f); }
}

public class VillagerJobTanner : VillagerJob
{
    void Awake() { steps = new Action[] { ProcessSkinLogic, CraftLogic }; }
    void ProcessSkinLogic() { work += TimeManager.deltaTime; Done(6f); }
    void CraftLogic() { work += TimeManager.deltaTime; Done(6f); }
}

public class VillagerJobWoodcutter : VillagerJob
{
    void Awake() { steps = new Action[] { HarvestLogic, SawLogic, PlantTreeLogic }; }
    void HarvestLogic() { work += TimeManager.deltaTime; Done(5f); }
    void SawLogic() { work += TimeManager.deltaTime; Done(3f); }
    void PlantTreeLogic() { work += TimeManager.deltaTime; Done(2f); }
}
