// Stand-in for the game's own assembly (Assembly-CSharp): the clock, the roster, the entity
// registry and the invasion that the plug-ins read and patch. Plain vanilla work only, just enough
// that the game's loop calls, in the game's order, each method a plug-in patches. The classes are
// partial: each file of this folder holds what one side of the game needs.
using System.Collections.Generic;
using UnityEngine;

public enum Team { Defenders, Enemy }
public enum SquadTier { Basic, Advanced, Elite, Siege, Boss }
public enum DifficultyLevel { Easy, Medium, Hard, Brutal }

/// <summary>The game's clock: stands still while devPause is set.</summary>
public partial class TimeManager : MonoBehaviour
{
    public static TimeManager instance;
    public static float time;
    public static float deltaTime;
    public bool devPause;

    void Awake() { instance = this; }

    void Update()
    {
        deltaTime = devPause ? 0f : Time.deltaTime;
        time += deltaTime;
    }
}

public class Global : MonoBehaviour
{
    public static Global instance;
    public GlobalCharacters characters;
    void Awake() { instance = this; }
}

/// <summary>The roster of squad prefabs.</summary>
public class GlobalCharacters
{
    public List<Squad> squadPrefabs = new List<Squad>();
    public List<Squad> bossSquadPrefabs = new List<Squad>();

    public Squad GetSquadOfTier(SquadTier tier)
    {
        var pool = squadPrefabs.FindAll(s => s != null && s.tier == tier);
        return pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : null;
    }
}

public partial class EntityManager : MonoBehaviour
{
    public static EntityManager instance;
    public int maxActiveSquads = 10;
    public List<Squad> allSquads = new List<Squad>();
    public List<Building> allBuildings = new List<Building>();
    public List<Character> allCharacters = new List<Character>();

    void Awake() { instance = this; }

    /// <summary>The invaders' squads on the field.</summary>
    public List<Squad> GetInvasionSquads(bool includeDead, bool onlyActive)
    {
        var list = new List<Squad>();
        foreach (var s in allSquads)
        {
            if (ReferenceEquals(s, null) || !s.isInvader) continue;
            if (s == null && !includeDead) continue;
            if (onlyActive && s != null && !s.gameObject.activeSelf) continue;
            list.Add(s);
        }
        return list;
    }

    void LateUpdate()
    {
        allSquads.RemoveAll(s => s == null);
        allCharacters.RemoveAll(c => c == null);
        allBuildings.RemoveAll(b => b == null);
    }
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    void Awake() { instance = this; }
    public void Ping(Vector3 position, Color color) { Debug.Log("[Game] Minimap ping at " + position); }
}

public class GUIInvasionStatusPanel : MonoBehaviour
{
    public static GUIInvasionStatusPanel instance;
    void Awake() { instance = this; }
    public void UpdateDisplay() { }
}

/// <summary>Extra squads a map adds on a given wave.</summary>
public class AppendForce
{
    public int wave;
    public List<Squad> squads = new List<Squad>();
}

/// <summary>The invasion: counts waveTimer down, then generates, spawns and starts the wave
/// currentWave, checks reinforcements during the attack and ends it when the invaders are gone;
/// EndAttack moves to the next wave and sets its countdown, a new game's first one too.</summary>
public partial class InvasionManager : MonoBehaviour
{
    public static InvasionManager instance;
    public int currentWave;
    public DifficultyLevel difficulty = DifficultyLevel.Medium;
    public bool endlessMode, attackInProgress;
    public float waveTimer = 900f;
    public float waveDelay = 900f, bossWaveDelay = 1200f;
    public int finalWave = 15;
    public List<Squad> invasionForce = new List<Squad>();
    public List<Squad> invasionReinforcements = new List<Squad>();
    public Squad currentBoss, lastBoss, LastWaveAppendSquad;
    public List<Squad> usedBosses = new List<Squad>();
    public List<AppendForce> appendForces = new List<AppendForce>();

    public int currentStage { get { return currentWave / 5; } }
    public int endWave { get { return finalWave; } }

    void Awake() { instance = this; }

    public void Reset()
    {
        currentWave = 0;
        endlessMode = attackInProgress = false;
        waveTimer = waveDelay;
        invasionForce.Clear();
        invasionReinforcements.Clear();
        usedBosses.Clear();
        currentBoss = null;
    }

    void Update()
    {
        if (TimeManager.deltaTime <= 0f) return;
        if (!attackInProgress)
        {
            waveTimer -= TimeManager.deltaTime;
            if (waveTimer <= 0f) NextWave();
            return;
        }
        InvasionReinforcementCheck();
        if (invasionReinforcements.Count == 0 && EntityManager.instance.GetInvasionSquads(false, true).Count == 0) EndAttack();
    }

    void NextWave()
    {
        if (IsBossWave()) PickRandomBoss();
        invasionForce = GenerateInvasionForce();
        SpawnInvasionWave();
        StartAttackWave();
    }

    public bool IsBossWave() { return currentWave > 0 && currentWave % 3 == 0; }

    public void PickRandomBoss()
    {
        var bosses = Global.instance.characters.bossSquadPrefabs;
        currentBoss = bosses.Count > 0 ? bosses[Random.Range(0, bosses.Count)] : null;
        if (currentBoss != null) usedBosses.Add(currentBoss);
    }

    /// <summary>Two squads, one more each wave, of the stage's tier; the boss on a boss wave.</summary>
    public List<Squad> GenerateInvasionForce()
    {
        var force = new List<Squad>();
        var chars = Global.instance.characters;
        SquadTier tier = (SquadTier)Mathf.Min(currentStage, (int)SquadTier.Elite);
        for (int i = 0; i < 1 + currentWave; i++)
        {
            Squad s = chars.GetSquadOfTier(tier) ?? chars.GetSquadOfTier(SquadTier.Basic);
            if (s != null) force.Add(s);
        }
        if (IsBossWave() && currentBoss != null) force.Add(currentBoss);
        invasionForce = force;
        return force;
    }

    /// <summary>Puts the force on random border tiles, up to the active-squad cap; the rest wait.</summary>
    public void SpawnInvasionWave()
    {
        var em = EntityManager.instance;
        int active = em.GetInvasionSquads(false, true).Count;
        foreach (var prefab in invasionForce)
        {
            if (prefab == null) continue;
            if (active >= em.maxActiveSquads) { invasionReinforcements.Add(prefab); continue; }
            SpawnSquad(prefab);
            active++;
        }
        invasionForce.Clear();
    }

    Squad SpawnSquad(Squad prefab)
    {
        WorldMapTile tile = WorldMapManager.instance.entranceData.RandomBorderTile();
        Squad squad = Object.Instantiate(prefab, tile.position, Quaternion.identity);
        squad.isInvader = true;
        squad.team = Team.Enemy;
        squad.invaderAttackGoal = GetRandomAttackBuilding();
        squad.invaderAttackDelay = 5f;
        EntityManager.instance.allSquads.Add(squad);
        return squad;
    }

    public void StartAttackWave()
    {
        attackInProgress = true;
        Debug.Log("[Game] Wave " + currentWave + " attacks.");
    }

    public void InvasionReinforcementCheck()
    {
        var em = EntityManager.instance;
        if (invasionReinforcements.Count == 0 || em.GetInvasionSquads(false, true).Count >= em.maxActiveSquads) return;
        Squad prefab = invasionReinforcements[0];
        invasionReinforcements.RemoveAt(0);
        if (prefab != null) SpawnSquad(prefab);
    }

    /// <summary>Ends the wave fought (none at a new game's wave 0), then counts down to the next.</summary>
    public void EndAttack()
    {
        attackInProgress = false;
        if (currentWave > 0) Debug.Log("[Game] Wave " + currentWave + " repelled.");
        if (!endlessMode && currentWave >= endWave) VictoryToEndlessMode();
        currentWave++;
        waveTimer = IsBossWave() ? bossWaveDelay : waveDelay;
    }

    public void VictoryToEndlessMode()
    {
        endlessMode = true;
        Debug.Log("[Game] Victory: endless mode.");
    }

    public static Building GetRandomAttackBuilding()
    {
        var pool = EntityManager.instance.allBuildings.FindAll(b => b != null && !b.isWall && !b.isTrap);
        return pool.Count > 0 ? pool[Random.Range(0, pool.Count)] : null;
    }
}

public partial class TownManager : MonoBehaviour
{
    public static TownManager instance;
    public Building keep;
    void Awake() { instance = this; }
}
