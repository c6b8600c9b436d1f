using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;


namespace UngodlyReignfallAI;



/// <summary> Counters, for the settings page and the log file. Kept as plain public ints because
/// every change to them happens on the main thread inside a patched method. </summary>
public static class Telemetry
{
	public static int WarpsBlocked;
	public static int WarpsAllowedAtSpawn;
	public static int WalkOutsStarted;
	public static int WalkOutsCompleted;
	public static int GateWalkOuts;
	public static int TeleportsDetected;
	public static string LastTeleport = "none";

	public static int ReinforcementsMarched;

	public static int MoveCalls;
	public static int PathsPending;
	public static int PartialPaths;
	public static int InvalidPaths;
	public static int DestinationsSnapped;
	public static int StuckRescues;
	public static int RoutesRequested;
	public static int RoutesCompleted;
	public static int RoutesFailed;
	public static int Unreachable;

	public static int RegroupingNow;
	public static int FormationSlotsProjected;
	public static int SquadsManaged;
	public static int SquadThinks;
	public static int DecisionChanges;
	public static int Routs;
	public static int Rallies;

	public static int TargetPicks;
	public static int RangedPicks;
	public static int FlankMoves;
	public static int StrafeLeft;
	public static int StrafeRight;
	public static int BreachPlans;
	public static int TowerPicks;
	public static int KiteMoves;
	public static int GuardResponses;

	public static int PartialPlans;
	public static int PartialObjectives;
	public static int ObjectiveFallbacks;
	public static int EdgeRecoveries;

	public static float ThinkMsLastTick;
	public static float ThinkAt;

	public static int GridRebuilds;
	public static int GridQueries;

	public static int PathCacheHits;
	public static int PathCacheMisses;

	public static int MovementSamples;
	public static int ProjectileSamples;
	public static int RangedShotsScheduled;

	public static int PlannerNodesLastFrame;
	public static int PlannerQueue;

	public static int Exceptions;

	public static void ResetAll()
	{
		// Every counter must be listed here. A new field left out would carry over across resets.
		// LastTeleport goes back to "none", not null.
		WarpsAllowedAtSpawn = WalkOutsCompleted = WalkOutsStarted = WarpsBlocked = GateWalkOuts = 0;
		TeleportsDetected = 0; LastTeleport = "none";
		ReinforcementsMarched = 0;
		StuckRescues = DestinationsSnapped = InvalidPaths = PartialPaths = PathsPending = MoveCalls = 0;
		FormationSlotsProjected = RegroupingNow = Unreachable = RoutesFailed = RoutesCompleted = RoutesRequested = 0;
		RangedPicks = TargetPicks = Rallies = Routs = DecisionChanges = SquadThinks = SquadsManaged = 0;
		GuardResponses = KiteMoves = TowerPicks = BreachPlans = StrafeRight = StrafeLeft = FlankMoves = 0;
		EdgeRecoveries = ObjectiveFallbacks = PartialObjectives = PartialPlans = 0;
		ThinkMsLastTick = ThinkAt = 0f;
		ProjectileSamples = MovementSamples = PathCacheMisses = PathCacheHits = GridQueries = GridRebuilds = 0;
		Exceptions = PlannerQueue = PlannerNodesLastFrame = RangedShotsScheduled = 0;
	}
}

/// <summary> Typed, allocation-light reads of the world map. The map is a square grid with four
/// or eight neighbours, the diagonal ones at sqrt(2) cost. </summary>
public static class TileGrid
{
	public static WorldMapNav Nav
	{
		// Null while no WorldMapManager instance exists, and every member below treats that as an
		// empty map.
		get { return WorldMapManager.instance != null ? WorldMapManager.instance.mapNav : null; }
	}

	public static bool Ready
	{
		// A grid that exists but is empty is still not ready.
		get { WorldMapNav n = Nav; return n != null && n.grid != null && n.grid.Length > 0; }
	}

	public static int Count
	{
		get { WorldMapNav n = Nav; return (n != null && n.grid != null) ? n.grid.Length : 0; }
	}

	public static WorldMapTile Tile(int idx)
	{
		WorldMapNav n = Nav;
		// Out-of-range indices give null. So does a node that is not a WorldMapTile, because of
		// the as cast.
		if (n == null || n.grid == null || idx < 0 || idx >= n.grid.Length) return null;
		return n.grid[idx] as WorldMapTile;
	}

	public static int IndexAt(Vector3 pos)
	{
		WorldMapNav n = Nav;
		if (n == null) return -1;
		return n.NodeIdxFromWorldPosition(pos);
	}

	public static int IndexOf(int q, int r)
	{
		WorldMapNav n = Nav;
		if (n == null || n.grid == null) return -1;
		// Try the array's own formula r*size+q first, take it only when the node there really
		// is this coordinate, and otherwise ask for it properly.
		if (q < 0 || r < 0 || q >= n.mapHorizontalSize || r >= n.mapVerticalSize) return -1;
		// Example: a horizontal size of 50 with q 3, r 2 gives 103. It is accepted only if that
		// node holds those coordinates.
		int cand = r * n.mapHorizontalSize + q;
		if (cand >= 0 && cand < n.grid.Length)
		{
			MapNavKit.MapNavNode c = n.grid[cand];
			if (c != null && c.q == q && c.r == r)
				return c.isValid ? cand : -1;
		}
		// Out-of-range, null and invalid nodes all come back as -1, the same as off-map
		// coordinates.
		int idx = n.NodeIdx(q, r);
		return (idx < 0 || idx >= n.grid.Length || n.grid[idx] == null || !n.grid[idx].isValid) ? -1 : idx;
	}

	// The first four offsets are the straight neighbours, the second four the diagonals.
	static readonly int[] DQ8 = { 1, -1, 0, 0, 1, 1, -1, -1 };
	/// <summary>
	/// DQ8 and DR8 are read by index together. Indices 4 and up are the diagonals, which Neighbours
	/// marks with i &gt;= 4.
	/// </summary>
	static readonly int[] DR8 = { 0, 0, 1, -1, 1, -1, 1, -1 };

	/// <summary> The walkable neighbours of a node, with which of them are diagonal. </summary>
	public static int Neighbours(int idx, int[] outIdx, bool[] outDiag)
	{
		// outIdx and outDiag must hold at least 8 entries. A bad or empty index yields 0
		// neighbours.
		WorldMapNav n = Nav;
		if (n == null || n.grid == null || idx < 0 || idx >= n.grid.Length || n.grid[idx] == null) return 0;

		MapNavKit.MapNavNode t = n.grid[idx];
		int dirs = n.diagonalNeighbours ? 8 : 4;
		int c = 0;
		for (int i = 0; i < dirs; i++)
		{
			int ni = IndexOf(t.q + DQ8[i], t.r + DR8[i]);
			if (ni < 0) continue;
			outIdx[c] = ni;
			outDiag[c] = i >= 4;
			c++;
		}
		return c;
	}

	/// <summary> Chebyshev distance in steps when diagonals are allowed, Manhattan distance
	/// otherwise. </summary>
	public static int Chebyshev(int a, int b)
	{
		WorldMapNav n = Nav;
		// No null or range checks here: both indices must be valid nodes and Nav must exist.
		// Example: dq 3, dr 5 gives 5 with diagonals and 8 without.
		MapNavKit.MapNavNode na = n.grid[a];
		MapNavKit.MapNavNode nb = n.grid[b];
		int dq = Mathf.Abs(na.q - nb.q);
		int dr = Mathf.Abs(na.r - nb.r);
		return n.diagonalNeighbours ? Mathf.Max(dq, dr) : dq + dr;
	}
}

/// <summary> The base for tile-grid problems, so both routes share one model of the map. </summary>
public abstract class TileProblem : IPlanProblem
{
	public int Goal;

	/// <summary>
	/// Sized for the 8 possible neighbours. Shared per instance, so one problem must not expand two
	/// nodes at once.
	/// </summary>
	protected readonly int[] _neighbours = new int[8];
	protected readonly bool[] _diagonal = new bool[8];

	public int Capacity { get { return TileGrid.Count; } }

	/// <summary>
	/// A negative goal, or a start already on the goal, is not a valid start.
	/// </summary>
	public virtual bool IsValidStart(int start) { return start >= 0 && Goal >= 0 && start != Goal; }
	public bool IsGoal(int node) { return node == Goal; }
	public virtual float Heuristic(int node) { return TileGrid.Chebyshev(node, Goal); }

	public int Expand(int node, int[] succ, float[] cost)
	{
		// Only steps with a positive cost are passed on. The returned count tells how many entries
		// of succ and cost are filled.
		int n = TileGrid.Neighbours(node, _neighbours, _diagonal);
		int c = 0;
		for (int i = 0; i < n; i++)
		{
			float s = StepCost(node, _neighbours[i], _diagonal[i]);
			if (s <= 0f) continue;      // <= zero means impassable; the planner never sees a negative
			succ[c] = _neighbours[i];
			cost[c] = s;
			c++;
		}
		return c;
	}

	protected abstract float StepCost(int from, int to, bool diagonal);
}

/// <summary> Route the player walks: never through a cliff, the sea or a standing building other
/// than an open gate, and roads are cheaper than open ground. </summary>
public sealed class WalkRouteProblem : TileProblem
{
	public int Start;

	/// <summary> Steps counted at the road price, 0.8, so the estimate never exceeds the cheapest route. </summary>
	public override float Heuristic(int node) { return base.Heuristic(node) * 0.8f; }

	protected override float StepCost(int from, int to, bool diagonal)
	{
		WorldMapTile t = TileGrid.Tile(to);
		if (t == null) return 0f;
		if (t.hasCliff || t.isWater) return 0f;

		// Never *enter* another building. Only an open gate (craftingReady) is enterable;
		// a shut one is a wall.
		if (to != Goal && t.building != null && !t.building.status.isDestroyed && t.building.status.placed)
		{
			// The goal tile skips this check, so a walk may end at a building. Any standing
			// building other than an open gate blocks.
			BuildingGate g = t.building as BuildingGate;
			if (g == null) return 0f;
			if (!g.status.craftingReady) return 0f;
		}

		float cost = diagonal ? 1.41421f : 1f;
		// Example: a diagonal step on a road costs 1.41421 x 0.8, about 1.13.
		if (t.hasRoad) cost *= 0.8f;   // roads read better to a player than a crow line
		return cost;
	}
}

/// <summary> Route an attack takes: a wall between here and the goal is a large finite price, not
/// an impassable one, so breaking through can still beat going around the world. </summary>
public sealed class BreachRouteProblem : TileProblem
{
	/// <summary>
	/// Defaults: a wall costs 10 steps of open ground, a gate 5.
	/// </summary>
	public float WallCost = 10f;
	public float GateCost = 5f;
	public float TowerDanger;
	public float Concentrate;
	public float[] DangerByTile;
	public System.Collections.Generic.HashSet<int> SharedBreaches;

	protected override float StepCost(int from, int to, bool diagonal)
	{
		WorldMapTile t = TileGrid.Tile(to);
		if (t == null) return 0f;
		if (t.hasCliff || t.isWater) return 0f;

		float c = 1f;
		Building b = t.building;
		if (b != null && b.isWall)
		{
			// A gate costs less to break than a wall.
			c = b.typeReference == BuildingType.GATE ? GateCost : WallCost;

			// Concentration: a breach another squad's route already uses is cheaper, so
			// squads land on the same tile instead of each one making a private hole.
			if (Concentrate > 0f && SharedBreaches != null && SharedBreaches.Contains(to))
				c = Mathf.Max(1f, c * (1f - 0.75f * Concentrate));
		}

		// Tiles under tower fire cost extra.
		if (TowerDanger > 0f && DangerByTile != null && to < DangerByTile.Length)
			c += DangerByTile[to] * TowerDanger;

		// Example: a shared wall with Concentrate 1 drops from 10 to 2.5, never below 1. Tower
		// danger is added after that discount, and tiles beyond DangerByTile get none.
		return c;
	}

	public BreachRouteProblem() { }
}


/// <summary> Target choice for towers: siege units, wounded units and units close to the keep
/// score higher. </summary>
public static class Towers
{
	/// <summary>
	/// True only when the mod is on, tower AI is enabled and the mode is Smart.
	/// </summary>
	public static bool Handles
	{
		get { return C.On && C.EnableTowerAI.Value && C.TowerMode.Value == TowerTargeting.Smart; }
	}

	// Patchless privates, resolved once.
	static readonly Func<Turret, Character, bool> IsValid = AccessTools.MethodDelegate<Func<Turret, Character, bool>>(AccessTools.Method(typeof(Turret), "isValidTarget"));

	/// <summary>
	/// Shared lists, with _score kept index-aligned with _cand. Both are left cleared or rebuilt on
	/// each call.
	/// </summary>
	static readonly List<Character> _cand = new List<Character>(64);
	static readonly List<float> _score = new List<float>(64);

	/// <summary>
	/// Stickiness is a per-call chance of keeping the current target, and it applies only if the
	/// turret still accepts it.
	/// </summary>
	public static Character PickTarget(Turret t)
	{
		// Sticky enough not to dither between two men every frame.
		if (t.target != null && UnityEngine.Random.value < C.TowerStickiness.Value && IsValid(t, t.target))
			return t.target;

		Vector3 pos = t.transform.position;
		// Reach plus a step, so one walking onto the edge is already being tracked.
		Spatial.Near(pos, t.range.y + 2f, t.team, false, _cand);

		_score.Clear();

		Building keep = TownManager.instance != null ? TownManager.instance.keep : null;
		// The tower's own position is a fallback only. The keep term below is skipped when there
		// is no keep.
		Vector3 keepPos = keep != null ? keep.centerPosition : pos;

		float siege = C.TowerSiegePriority.Value;
		float hurt = C.TowerWoundedPriority.Value;
		float near = C.TowerKeepThreatPriority.Value;

		for (int i = 0; i < _cand.Count; i++)
		{
			Character c = _cand[i];
			// Example: with wounded priority 2, a unit at 25% health adds 1.5. With keep priority
			// 1, a unit 20 from the keep adds 0.75, and one beyond 80 adds nothing.
			float s = 1f;

			if (c.traits.isSiege
				|| (c.charAI != null && c.charAI.targetBuilding != null)
				|| (c.squad != null && c.squad.targetBuilding != null))
				s += siege;

			// Wounded targets score higher.
			s += (1f - Mathf.Clamp01(c.stats.healthPercentage)) * hurt;

			// Closer to the keep scores higher.
			if (keep != null)
			{
				float d = MathX.FlatDist(c.myTransform.position, keepPos);
				s += (1f - Mathf.Clamp01(d / 80f)) * near;
			}

			// A little jitter, so volleys do not aim on exact ties.
			s *= UnityEngine.Random.Range(0.9f, 1.1f);
			// The jitter is up to 10% either way, so a large priority gap still decides the pick.
			_score.Add(s);
		}

		// Best score first; take the first one the turret accepts. Cheap and the lists are tiny.
		for (int i = 0; i < _cand.Count; i++)
		{
			// Each pass takes the highest remaining score. Spent entries are set to MinValue and
			// are never strictly greater than bs, so they are skipped. At most Count tries are
			// made.
			int best = -1; float bs = float.MinValue;
			for (int j = 0; j < _cand.Count; j++)
				if (_score[j] > bs && _cand[j] != null) { bs = _score[j]; best = j; }
			if (best < 0) break;

			Character c = _cand[best];
			_score[best] = float.MinValue;

			if (IsValid(t, c))
			{
				Telemetry.TowerPicks++;
				// Cleared on both exits so no Character reference outlives the call.
				_cand.Clear();
				return c;
			}
		}

		_cand.Clear();
		return null;
	}
}

/// <summary> A candidate's answers to the questions scoring asks of it, computed once per
/// candidate per tick. </summary>
public sealed class TargetCtx
{
	public Character Self;
	public Character Target;
	public float Dist;
	public int Attackers;
}
