// The example host's world, the battle side: the map's grid, a squad of bowmen by the keep, the
// guards' posts (the first squad west of the keep, the second in the gate), siege rams that are
// siege units, and the player's moves during a run: at 3 s a barracks is placed where the first
// squad's leader stands, at 5 s the gate closes on its guards, at 8 s it opens again.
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
}
