/*
 * Works out where each squad spawns around a front tile. A placement pattern gives an XZ offset,
 * and optional random jitter is added to it. The candidate is then checked against tile flags,
 * distance from squads already placed, and physics obstacles. Resolve drives this: it cycles
 * through the front tile and nearby border tiles as origins for up to a configured number of
 * attempts, then falls back. All tuning comes from C, the obstacle mask is cached in static fields
 * between calls, and Resolve reads the caller's placed list without adding to it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorreNex
{
    /// <summary>
    /// Computes spawn positions per pattern and filters out unwanted tiles.
    /// </summary>
    public static class SpawnGeometry
    {
        // ---------------------------------------------------------- validation

        public enum Reject { None, OffMap, Cliff, Water, Building, NeutralZone, PlayerTerritory, Obstacle, TooClose }

        // ------------------------------------------------- low-level helpers

        private static int _maskValue;
        /// <summary>
        /// Holds the layer-name string the cached mask was built from; starting at null forces a
        /// build on the first call with a non-null setting.
        /// </summary>
        private static string _maskSource = null;

        /// <summary>Resolves the configured obstacle layer names to a bit mask.</summary>
        public static int ObstacleMask()
        {
            // The "Obstacle" default applies only when the setting object itself is missing.
            string names = C.ObstacleLayers != null ? C.ObstacleLayers.Value : "Obstacle";
            // The cache is keyed by string equality, so editing the setting triggers a rebuild on
            // the next call.
            if (names == _maskSource) return _maskValue;
            int mask = 0;
            if (!string.IsNullOrEmpty(names))
            {
                var parts = names.Split(',');
                for (int i = 0; i < parts.Length; i++)
                {
                    string n = parts[i].Trim();
                    if (n.Length == 0) continue;
                    // NameToLayer gives -1 for unknown names; each known layer sets its bit, so
                    // layers 8 and 9 give a mask of 768.
                    int bit = LayerMask.NameToLayer(n);
                    if (bit >= 0) mask |= 1 << bit;
                    else Log.Warn("Obstacle layer \"" + n + "\" does not exist in this build; ignoring it.");
                }
            }
            // The result is cached even when it is 0, so a warning about an unknown layer is
            // logged once per distinct setting string, not on every call.
            _maskSource = names;
            _maskValue = mask;
            return mask;
        }

        /// <summary>
        /// Offset (in metres, on the XZ plane) of the <paramref name="index"/>-th of
        /// <paramref name="total"/> squads about the origin.
        /// </summary>
        public static Vector3 PatternOffset(PlacementPattern pattern, int index, int total,
            Vector3 frontPos, Vector3 townPos)
        {
            float radius = Mathf.Max(0.01f, C.PatternRadius.Value);
            float inner = C.PatternInnerRadius.Value;
            float sizeX = C.PatternSizeX.Value;
            float sizeZ = C.PatternSizeZ.Value;
            float spacing = C.GridSpacing.Value;
            // Clamping keeps Grid's row and column and the line patterns' fraction t non-negative.
            if (total < 1) total = 1;
            if (index < 0) index = 0;

            switch (pattern)
            {
                // Ignores index and total: a random point within 5 m, with the vertical part
                // dropped.
                case PlacementPattern.Vanilla:
                    {
                        // Mirror the game's own randomisation.
                        Vector3 v = Random.insideUnitSphere * 5f;
                        return new Vector3(v.x, 0f, v.z);
                    }

                // A zero offset, so the position varies only with the origin tile and the jitter.
                case PlacementPattern.RandomPoint:
                    return Vector3.zero;

                case PlacementPattern.Circle:
                    {
                        float a = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                        // The distance is uniform in radius rather than in area, so points crowd
                        // toward the centre.
                        float r = Random.Range(0f, radius);
                        return new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                    }

                case PlacementPattern.Ring:
                    {
                        float lo = inner;
                        float hi = radius;
                        Cfg.OrderPair(ref lo, ref hi);
                        float a = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                        float r = Random.Range(lo, hi);
                        return new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r);
                    }

                case PlacementPattern.Square:
                    return new Vector3(
                        Random.Range(-sizeX * 0.5f, sizeX * 0.5f), 0f,
                        Random.Range(-sizeZ * 0.5f, sizeZ * 0.5f));

                // The grid is centred on the origin. With total 5: cols = ceil(sqrt 5) = 3 and
                // rows = 2. Index 4 gives row 1, col 1, offX 1 and offZ 0.5, so the offset is (0,
                // 0.5 × spacing).
                case PlacementPattern.Grid:
                    {
                        int cols = Mathf.Max(1, Mathf.CeilToInt(Mathf.Sqrt(total)));
                        int row = index / cols;
                        int col = index % cols;
                        int rows = Mathf.Max(1, Mathf.CeilToInt((float)total / cols));
                        float offX = (cols - 1) * 0.5f;
                        float offZ = (rows - 1) * 0.5f;
                        return new Vector3((col - offX) * spacing, 0f, (row - offZ) * spacing);
                    }

                case PlacementPattern.Spiral:
                    {
                        // k starts at 1, so even index 0 sits away from the centre: at 137.5° and
                        // a distance of one tightness unit.
                        float k = index + 1f;
                        float ang = k * 137.50777f * Mathf.Deg2Rad; // golden angle
                        // A radius growing with sqrt(k) while the angle turns by the golden angle
                        // spreads squads fairly evenly by area.
                        float r = Mathf.Sqrt(k) * Mathf.Max(0.05f, C.SpiralTightness.Value);
                        return new Vector3(Mathf.Cos(ang) * r, 0f, Mathf.Sin(ang) * r);
                    }

                case PlacementPattern.WaveLine:
                    {
                        // t runs from 0 to 1 across squads, and a single squad sits at t 0.5, the
                        // middle. With total 5 and index 1: t = 0.25, x = -sizeX/4, z = sin(π/2) ×
                        // radius/2 = radius/2, one full sine period along the line.
                        float t = total <= 1 ? 0.5f : index / (float)(total - 1);
                        float x = Mathf.Lerp(-sizeX * 0.5f, sizeX * 0.5f, t);
                        float z = Mathf.Sin(t * Mathf.PI * 2f) * (radius * 0.5f);
                        return new Vector3(x, 0f, z);
                    }

                case PlacementPattern.Cluster:
                    {
                        int clusters = Mathf.Max(1, C.ClusterCount.Value);
                        float spread = Mathf.Max(0.05f, C.ClusterSpread.Value);
                        // Squads are dealt round-robin to cluster centres spaced evenly on the
                        // radius circle. With 3 clusters, index 4 goes to cluster 1, at 120°, plus
                        // square jitter of half-width spread.
                        int which = index % clusters;
                        float a = (360f / clusters) * which * Mathf.Deg2Rad;
                        Vector3 centre = new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
                        Vector3 jitter = new Vector3(Random.Range(-spread, spread), 0f, Random.Range(-spread, spread));
                        return centre + jitter;
                    }

                case PlacementPattern.Arc:
                    {
                        Vector3 axis = townPos - frontPos;
                        axis.y = 0f;
                        // Points from front toward town; when the two coincide, a random direction
                        // is used instead.
                        float baseAng = axis.sqrMagnitude > 0.0001f
                            ? Mathf.Atan2(axis.z, axis.x)
                            : Random.Range(0f, Mathf.PI * 2f);
                        float sweep = Mathf.Clamp(C.ArcDegrees.Value, 1f, 360f) * Mathf.Deg2Rad;
                        float t = total <= 1 ? 0.5f : index / (float)(total - 1);
                        // The extra 90° centres the arc across the front-to-town axis, and squads
                        // are spread evenly over the clamped sweep.
                        float ang = baseAng + (Mathf.PI * 0.5f) + Mathf.Lerp(-sweep * 0.5f, sweep * 0.5f, t);
                        return new Vector3(Mathf.Cos(ang) * radius, 0f, Mathf.Sin(ang) * radius);
                    }

                case PlacementPattern.BorderRun:
                    {
                        Vector3 axis = (townPos - frontPos);
                        axis.y = 0f;
                        // The cross product with up is the horizontal direction perpendicular to
                        // front-to-town; right is used when that axis is degenerate.
                        Vector3 dir = axis.sqrMagnitude > 0.0001f
                            ? Vector3.Cross(axis.normalized, Vector3.up)
                            : Vector3.right;
                        // t runs from -0.5 to 0.5, so total 3 gives offsets of -radius, 0 and
                        // +radius along dir; a lone squad stays at the origin.
                        float t = total <= 1 ? 0f : (index / (float)(total - 1) - 0.5f);
                        return dir * (t * radius * 2f);
                    }
            }
            // Reached only by pattern values with no case above, giving no offset.
            return Vector3.zero;
        }

        // ---------------------------------------------------------- validation

        public static Reject ValidateTile(WorldMapTile tile)
        {
            // Checks run in a fixed order and the first enabled match is reported, so a tile that
            // is both cliff and water reports Cliff.
            if (tile == null) return Reject.OffMap;
            if (C.RejectCliff.Value && tile.hasCliff) return Reject.Cliff;
            if (C.RejectWater.Value && tile.isWater) return Reject.Water;
            if (C.RejectBuilding.Value && tile.building != null) return Reject.Building;
            if (C.RejectNeutralZone.Value && tile.neutralZone) return Reject.NeutralZone;
            if (C.RejectPlayerTerritory.Value && tile.territory) return Reject.PlayerTerritory;
            return Reject.None;
        }

        public static Reject ValidatePosition(Vector3 pos, List<Vector3> alreadyPlaced)
        {
            WorldMapManager map = WorldMapManager.instance;
            // Without a map instance every check is skipped, including separation and obstacles,
            // and the position passes.
            if (map == null) return Reject.None;
            WorldMapTile tile = map.GetTileAtPosition(pos);
            Reject r = ValidateTile(tile);
            if (r != Reject.None) return r;

            float minSep = C.MinSquadSeparation.Value;
            if (minSep > 0f && alreadyPlaced != null)
            {
                // Squared distances avoid a square root, and the zeroed y means height differences
                // do not count toward separation.
                float minSqr = minSep * minSep;
                for (int i = 0; i < alreadyPlaced.Count; i++)
                {
                    Vector3 d = alreadyPlaced[i] - pos;
                    d.y = 0f;
                    if (d.sqrMagnitude < minSqr) return Reject.TooClose;
                }
            }

            float checkR = C.ObstacleCheckRadius.Value;
            if (checkR > 0f)
            {
                int mask = ObstacleMask();
                // A mask of 0 means no configured layer resolved, so the sphere test is skipped;
                // the sphere is centred half a metre above the candidate.
                if (mask != 0 && Physics.CheckSphere(pos + Vector3.up * 0.5f, checkR, mask))
                    return Reject.Obstacle;
            }
            return Reject.None;
        }

        // ----------------------------------------------------------- resolve

        /// <summary>
        /// Resolves the final position for the <paramref name="index"/>-th of
        /// <paramref name="total"/> squads. When no valid spot is found, falls back to a
        /// vanilla-style position near the front tile if enabled, otherwise Vector3.zero.
        /// </summary>
        public static Vector3 Resolve(
            WorldMapTile frontTile, int index, int total,
            List<Vector3> placed, out int attemptsUsed, out Reject lastReject)
        {
            // The out values are set first so an early return reports zero attempts and no
            // rejection.
            attemptsUsed = 0;
            lastReject = Reject.None;
            if (frontTile == null) return Vector3.zero;

            Vector3 frontPos = frontTile.position;
            Vector3 town = TownCentre();
            bool placementOn = C.MasterEnable.Value && C.EnablePlacement.Value;
            // With placement off this becomes the Vanilla pattern, one attempt, no jitter and no
            // border origins: a 5 m disc around the front tile.
            PlacementPattern pattern = placementOn ? C.Pattern.Value : PlacementPattern.Vanilla;

            bool validate = placementOn && C.ValidateSpawns.Value;
            // Without validation only one attempt is made, and its candidate is returned
            // unchecked.
            int maxAttempts = validate ? Mathf.Max(1, C.MaxPlacementAttempts.Value) : 1;
            float jitter = placementOn ? Mathf.Max(0f, C.RandomOffset.Value) : 0f;

            List<WorldMapTile> origins = OriginTiles(frontTile,
                placementOn ? C.BorderSearchRadius.Value : 0);

            for (int a = 0; a < maxAttempts; a++)
            {
                attemptsUsed++;
                // Origins are cycled by attempt number; 3 origins over 7 attempts use indices
                // 0,1,2,0,1,2,0. The list always holds at least frontTile here.
                WorldMapTile originTile = origins.Count > 0
                    ? origins[Mathf.Min(origins.Count - 1, a % origins.Count)]
                    : frontTile;
                Vector3 origin = originTile.position;

                // The origin is passed as the front position, so Arc and BorderRun orient from the
                // chosen origin tile toward the town.
                Vector3 offset = PatternOffset(pattern, index, total, origin, town);
                if (jitter > 0f)
                {
                    offset.x += Random.Range(-jitter, jitter);
                    offset.z += Random.Range(-jitter, jitter);
                }

                // The height is the origin's; when validating it is replaced just below by the
                // height of the tile under the candidate.
                Vector3 cand = new Vector3(origin.x + offset.x, origin.y, origin.z + offset.z);

                if (!validate) return cand;

                WorldMapManager map = WorldMapManager.instance;
                if (map != null)
                {
                    WorldMapTile t = map.GetTileAtPosition(cand);
                    if (t != null) cand.y = t.position.y;
                }

                Reject rej = ValidatePosition(cand, placed);
                if (rej == Reject.None) return cand;
                // Only the most recent failure reason is kept.
                lastReject = rej;
            }

            // The fallback is centred on the front tile, not the last origin, and is not
            // validated.
            if (C.FallbackToVanillaPos.Value)
            {
                Vector3 v = frontPos + Random.insideUnitSphere * 5f;
                return new Vector3(v.x, frontPos.y, v.z);
            }
            // Vector3.zero is returned, with lastReject naming the final failure.
            return Vector3.zero;
        }

        private static List<WorldMapTile> OriginTiles(WorldMapTile tile, int radius)
        {
            var list = new List<WorldMapTile>();
            if (tile == null) return list;
            // The front tile goes first, so attempt 0 always starts from it.
            list.Add(tile);

            WorldMapManager map = WorldMapManager.instance;
            if (map == null || radius <= 0) return list;
            try
            {
                List<WorldMapTile> around = map.GetTilesAroundSimple(tile, radius, false);
                for (int i = 0; i < around.Count; i++)
                {
                    WorldMapTile t = around[i];
                    // Only border tiles are added, and duplicates are skipped.
                    if (t != null && t.isBorderTile && !list.Contains(t))
                        list.Add(t);
                }
            }
            catch (System.Exception e) { Log.Ex("SpawnGeometry.OriginTiles", e); }
            // If the neighbour query throws, the error is logged and whatever was collected so far
            // is returned.
            return list;
        }

        /// <summary>The player's town centre (the keep); the world origin when there is no town.</summary>
        public static Vector3 TownCentre()
        {
            TownManager town = TownManager.instance;
            // A missing town manager or keep yields the world origin, which Arc and BorderRun then
            // aim at.
            if (town == null || town.keep == null) return Vector3.zero;
            return town.keep.transform.position;
        }
    }
}
