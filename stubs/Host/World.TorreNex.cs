// The example host's world, the waves' side: the map's designated final boss and final-wave squad,
// and a watcher that prints each squad once its troops stand (side, max health, a troop's max
// health and health, goal, attack delay) and, when the game quits, the active-squad cap the
// game is left with.
using System.Collections.Generic;
using UnityEngine;

public sealed partial class World
{
    partial void BuildWaves()
    {
        var chars = Global.instance.characters;
        Invasion.lastBoss = chars.bossSquadPrefabs.Find(s => s.squadID == "Giant");
        Invasion.LastWaveAppendSquad = chars.squadPrefabs.Find(s => s.squadID == "Knights");
        new GameObject("SquadWatch").AddComponent<SquadWatch>();
    }
}

public class SquadWatch : MonoBehaviour
{
    readonly HashSet<Squad> _seen = new HashSet<Squad>();

    void LateUpdate()
    {
        foreach (var s in EntityManager.instance.allSquads)
        {
            if (s == null || s.troops.Count == 0 || !_seen.Add(s)) continue;
            Debug.Log("[Host] " + s.team + " " + s.squadID + " stands at " + s.transform.position + ": max health "
                + s.GetMaxHealth().ToString("0") + " (troop " + s.troops[0].stats.maxHealth.ToString("0")
                + ", health " + s.troops[0].stats.health.ToString("0") + ")"
                + (s.isInvader ? ", goal " + (s.invaderAttackGoal != null ? s.invaderAttackGoal.name : "none")
                    + ", attacks in " + s.invaderAttackDelay.ToString("0.0") + "s" : string.Empty));
        }
    }

    void OnDestroy() { Debug.Log("[Host] Active squad cap at quit: " + EntityManager.instance.maxActiveSquads + "."); }
}
