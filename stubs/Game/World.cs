// Stand-in for the game's own assembly (Assembly-CSharp), continued: the map of hex tiles. The
// buildings are in Buildings.cs, the troops in Troops.cs and Squad.cs, the map's grid in MapNav.cs.
using System.Collections.Generic;
using UnityEngine;

/// <summary>One hex of the map: a node of the map's navigation grid (q, r from MapNavNode).</summary>
public partial class WorldMapTile : MapNavKit.MapNavNode
{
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
    /// <summary>Tile coordinates are axial ones shifted by origin, so they start at 0; the map's
    /// centre stands at centre in the world.</summary>
    public int origin;
    public Vector3 centre;
    public WorldMapNav mapNav;
    public EntranceData entranceData = new EntranceData();
    public Dictionary<(int, int), WorldMapTile> tiles = new Dictionary<(int, int), WorldMapTile>();

    void Awake() { instance = this; }

    /// <summary>Pointy hexes: axial (q, r) to the world plane and back.</summary>
    public Vector3 TileToWorld(int q, int r) { q -= origin; r -= origin; return centre + new Vector3(tileSize * Mathf.Sqrt(3f) * (q + r / 2f), 0f, tileSize * 1.5f * r); }

    public WorldMapTile GetTileAtPosition(Vector3 pos)
    {
        pos -= centre;
        float fr = pos.z / (tileSize * 1.5f);
        float fq = pos.x / (tileSize * Mathf.Sqrt(3f)) - fr / 2f;
        // Cube rounding.
        float fs = -fq - fr;
        int q = Mathf.RoundToInt(fq), r = Mathf.RoundToInt(fr), s = Mathf.RoundToInt(fs);
        float dq = Mathf.Abs(q - fq), dr = Mathf.Abs(r - fr), ds = Mathf.Abs(s - fs);
        if (dq > dr && dq > ds) q = -r - s; else if (dr > ds) r = -q - s;
        WorldMapTile t;
        return tiles.TryGetValue((q + origin, r + origin), out t) ? t : null;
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

