// Stand-in for the game's map grid (the MapNavKit asset and the game's WorldMapNav): the map's
// tiles as nodes of a grid indexed r * width + q, and a shortest path over them whose step cost a
// callback gives (0 or less = impassable).
using System.Collections.Generic;
using UnityEngine;

namespace MapNavKit
{
    public class MapNavNode : Object
    {
        public int q, r, idx = -1;
        public bool isValid = true;
    }

    public class MapNavBase : MonoBehaviour
    {
        public delegate float NodeCostCallback(MapNavNode fromNode, MapNavNode toNode);

        public MapNavNode[] grid = new MapNavNode[0];
        public float nodeSize = 1f;
        public int mapHorizontalSize, mapVerticalSize;
        public bool diagonalNeighbours;

        // The six neighbours of a hex in axial coordinates.
        static readonly int[] DQ = { 1, -1, 0, 0, 1, -1 }, DR = { 0, 0, 1, -1, -1, 1 };

        public int NodeIdx(int q, int r)
        {
            if (q < 0 || r < 0 || q >= mapHorizontalSize || r >= mapVerticalSize) return -1;
            return r * mapHorizontalSize + q;
        }

        /// <summary>The nodes after start up to end (empty when end cannot be reached).</summary>
        public List<T> Path<T>(MapNavNode start, MapNavNode end, NodeCostCallback callback) where T : MapNavNode
        {
            var result = new List<T>();
            if (start == null || end == null || start == end) return result;
            var cost = new Dictionary<MapNavNode, float> { [start] = 0f };
            var from = new Dictionary<MapNavNode, MapNavNode>();
            var open = new List<MapNavNode> { start };
            while (open.Count > 0)
            {
                int bi = 0;
                for (int i = 1; i < open.Count; i++) if (cost[open[i]] < cost[open[bi]]) bi = i;
                var n = open[bi];
                open.RemoveAt(bi);
                if (n == end) break;
                for (int k = 0; k < 6; k++)
                {
                    int ni = NodeIdx(n.q + DQ[k], n.r + DR[k]);
                    var m = ni < 0 ? null : grid[ni];
                    if (m == null || !m.isValid) continue;
                    float step = callback != null ? callback(n, m) : 1f;
                    if (step <= 0f) continue;
                    float c = cost[n] + step;
                    if (cost.TryGetValue(m, out float old) && old <= c) continue;
                    cost[m] = c;
                    from[m] = n;
                    if (!open.Contains(m)) open.Add(m);
                }
            }
            if (!from.ContainsKey(end)) return result;
            for (var n = end; n != start; n = from[n]) result.Add(n as T);
            result.Reverse();
            return result;
        }
    }
}

public class WorldMapNav : MapNavKit.MapNavBase
{
    public int NodeIdxFromWorldPosition(Vector3 position)
    {
        var t = WorldMapManager.instance != null ? WorldMapManager.instance.GetTileAtPosition(position) : null;
        return t != null ? t.idx : -1;
    }

    /// <summary>Lays the map's tiles out as the grid.</summary>
    public void Build(WorldMapManager map, int size)
    {
        mapHorizontalSize = mapVerticalSize = size;
        nodeSize = map.tileSize * Mathf.Sqrt(3f);
        grid = new MapNavKit.MapNavNode[size * size];
        foreach (var t in map.tiles.Values)
        {
            t.idx = NodeIdx(t.q, t.r);
            t.isValid = !t.isWater && !t.hasCliff;
            grid[t.idx] = t;
        }
    }
}
