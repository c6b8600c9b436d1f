namespace UngodlyReignfallAI
{
    /// <summary> Allowed logging level. </summary>
    public enum LogVerbosity
    {
        /// <summary>
        /// Declared from least to most output.
        /// </summary>
        Off,
        Errors,
        Normal,
        Verbose,
    }

    /// <summary>Defensive posture for every squad.</summary>
    public enum PlayerStance
    {
        /// <summary> Use the per squad intent and the game selected behavior. </summary>
        Vanilla,
        /// <summary> Pull every squad to its defense post. </summary>
        Defensive,
        Guard,
    }

    /// <summary>Per squad intent selector.</summary>
    public enum SquadIntent
    {
        /// <summary>Follow the stance and the game's own state machine.</summary>
        None,
        /// <summary>Disengage and return to the defensive post.</summary>
        Retreat,
        /// <summary>Ranged squad holds and fires at max range instead of closing.</summary>
        Kite,
        /// <summary>Hold position. Melee intercepts approaching enemies, ranged uses the extended range.</summary>
        Guard,
        /// <summary>Walk back to the defensive post.</summary>
        ReturnToPost,
        /// <summary>Gather inside the owner's aggro radius.</summary>
        Regroup,
        /// <summary>Stay inside escort range and intercept what threatens the escorted squad.</summary>
        Escort,
    }

    /// <summary>
    /// Melee strafe style in combat.
    /// </summary>
    public enum StrafeStyle
    {
        /// <summary>Leave the game's 50/50 strafe alone.</summary>
        Vanilla,
        /// <summary>Backsteps and presses downed targets, otherwise strafes to a random side.</summary>
        Balanced,
        /// <summary>Like Balanced, but strafes toward the side with fewer other attackers.</summary>
        Flanking,
    }

    /// <summary>How melee units reposition on a target out of range.</summary>
    public enum RelocationMode
    {
        /// <summary>The game's own relocate code.</summary>
        Vanilla,
        /// <summary>Outside melee range a free unit repositions on the target instead of idling.</summary>
        Flank,
    }

    /// <summary>Decision strategy for melee targeting and ranged retargeting. Vanilla is the game's own code.</summary>
    public enum TargetMode
    {
        /// <summary>Unmodified game code.</summary>
        Vanilla,
        /// <summary>Response curves scoring every target for melee and ranged picks.</summary>
        Utility,
    }

    /// <summary>Tower target selection.</summary>
    public enum TowerSelection
    {
        /// <summary>
        /// Vanilla is 0 in each of these selector enums, so an unset value selects Vanilla.
        /// </summary>
        Vanilla,
        Nearest,
    }

    /// <summary>Tower target picking and fire pacing.</summary>
    public enum TowerTargeting
    {
        Vanilla,
        Smart,
    }

    /// <summary>Breach route planner.</summary>
    public enum BreachPlanner
    {
        Vanilla,
        Goap,
    }

    public enum ArrivalMode
    {
        /// <summary>
        /// AtSquad is 0 and therefore the default value.
        /// </summary>
        AtSquad,
        MarchFromKeep,
    }

    public enum FormationStyle
    {
        Vanilla,
        Adaptive,
        Box,
        Line,
        Column,
        Wedge,
        Loose,
    }

    /// <summary>A search problem over integer nodes.</summary>
    public interface IPlanProblem
    {
        /// <summary>
        /// Nodes are integers. Expand fills caller-supplied arrays; only the first count entries
        /// are results, with cost[i] belonging to succ[i].
        /// </summary>
        int Capacity { get; }
        bool IsValidStart(int start);
        bool IsGoal(int node);
        float Heuristic(int node);
        /// <summary>Writes the successors of a node and their costs; returns their count.</summary>
        int Expand(int node, int[] succ, float[] cost);
    }

    /// <summary>Segment the AI coroutines run on.</summary>
    public enum MecSegmentChoice
    {
        /// <summary>
        /// First member, so default(MecSegmentChoice) is GameClockManual.
        /// </summary>
        GameClockManual,
        Update,
        SlowUpdate,
        RealtimeUpdate,
    }

    public enum OverlayCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    public enum PlanStatus
    {
        /// <summary>
        /// None is 0, so an unset status reads None.
        /// </summary>
        None,
        Waiting,
        Generating,
        Complete,
        Partial,
        Failed,
        InvalidStart,
    }

    public enum SettingKind
    {
        Bool,
        Int,
        Float,
        Enum,
        Key,
    }

    public enum UnreachablePolicy
    {
        /// <summary>
        /// TileRoute is 0 and therefore the default value.
        /// </summary>
        TileRoute,
        ClosestReachablePoint,
        HoldPosition,
    }
}
