// The example host's world, the battle side: the map's grid, a squad of bowmen by the keep, the
// guards' posts (the first squad west of the keep, the second in the gate), siege rams that are
// siege units, and the player's moves during a run: at 3 s a barracks is placed where the first
// squad's leader stands, at 5 s the gate closes on its guards, at 8 s it opens again. At the end
// it reports what the player would see of each squad: its formation's rows (front first) and,
// for invaders, what they march on and hit.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed partial class World
{
    public BuildingGate Gate;
    float _nextEvent = 3f;

    partial void BuildBattle()
    {
        Map.mapNav = Map.gameObject.AddComponent<WorldMapNav>();
        Map.mapNav.Build(Map, 2 * MapRadius + 1);
        Gate = (BuildingGate)Map.tiles[(MapRadius, MapRadius - 3)].building;
        PlayerSquads[0].transform.position = Map.TileToWorld(MapRadius - 1, MapRadius);
        PlayerSquads[1].transform.position = Gate.centerPosition;
        Squad bowmen = Object.Instantiate(Prefab("Bowmen", SquadTier.Basic, 5, 80f, 8f), Map.TileToWorld(MapRadius + 1, MapRadius), Quaternion.identity);
        bowmen.team = Team.Defenders;
        bowmen.traits.isRanged = true;
        bowmen.troopFab.stats.sight = 4f;
        Entities.allSquads.Add(bowmen);
        PlayerSquads.Add(bowmen);
        foreach (var s in Global.instance.characters.squadPrefabs)
            if (s.tier == SquadTier.Siege) s.troopFab.traits.isSiege = true;
        PlayerLoop.AfterLateUpdate += PlayerMoves;
    }

    void PlayerMoves()
    {
        if (TimeManager.time < _nextEvent) return;
        if (_nextEvent == 3f)
        {
            Character lead = PlayerSquads[0].leader;
            WorldMapTile t = lead != null ? Map.GetTileAtPosition(lead.myTransform.position) : null;
            if (t != null && t.building == null) Place<Building>("Barracks", t.q - MapRadius, t.r - MapRadius);
            _nextEvent = 5f;
        }
        else if (_nextEvent == 5f) { Gate.CloseGate(); _nextEvent = 8f; }
        else { Gate.OpenGate(); _nextEvent = float.MaxValue; }
    }

    partial void EndBattle()
    {
        foreach (var s in Entities.allSquads)
        {
            if (s == null || s.leader == null) continue;
            s.UpdateFormation();
            Transform t = s.leader.myTransform;
            var slots = s.formationPositions.Take(s.troops.Count).ToList();
            var rows = slots.GroupBy(p => Mathf.Round(Vector3.Dot(p - t.position, t.forward) * 10f)).OrderByDescending(g => g.Key).Select(g => g.Count());
            float gap = float.MaxValue;
            for (int i = 0; i < slots.Count; i++)
                for (int j = i + 1; j < slots.Count; j++) gap = Mathf.Min(gap, Vector3.Distance(slots[i], slots[j]));
            string line = "[Game] " + s.name + " (" + s.team + ", " + s.troops.Count + " troops): formation rows " + string.Join("-", rows) +
                          " spacing " + (slots.Count > 1 ? gap.ToString("F1") : "-");
            if (s.isInvader)
                line += "; goal " + Name(s.invaderAttackGoal) + ", attack building " + Name(s.invaderAttackBuilding) + ", tower " + Name(s.targetTower) + ", hitting " + Name(s.targetBuilding);
            Debug.Log(line);
        }
    }

    static string Name(Building b) { return b != null ? b.name : "none"; }
}
