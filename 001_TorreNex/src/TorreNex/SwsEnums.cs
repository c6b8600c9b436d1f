/*
 * Declares nine enums of named options, all with implicit values from zero. Six of them start with
 * Vanilla or Off, so an unset field of those types holds that member, because an enum's default is
 * its zero value.
 */
namespace TorreNex
{
    public enum CompositionMode { Vanilla, BudgetCurve, Hybrid }
    public enum DirectorStrategy { Off, Gentle, Balanced, Aggressive, Adaptive }
    public enum FrontSelection { Vanilla, MaxSpread, Clustered, RoadBiased, OppositeSides }
    public enum GoalSelection { Vanilla, NearestToFront, FarthestFromFront, PreferTowers, AvoidTowers }
    public enum LogVerbosity { Off, Errors, Normal, Verbose }
    public enum MecSegmentChoice { GameClockManual, Update, SlowUpdate, RealtimeUpdate }
    public enum OverlayCorner { TopLeft, TopRight, BottomLeft, BottomRight }
    /// <summary>
    /// Eleven members, valued 0 for Vanilla through 10 for BorderRun.
    /// </summary>
    public enum PlacementPattern
    {
        Vanilla,
        RandomPoint,
        Circle,
        Ring,
        Square,
        Grid,
        Spiral,
        WaveLine,
        Cluster,
        Arc,
        BorderRun
    }
    /// <summary>
    /// Bool is 0, so an uninitialised SettingKind reads as Bool.
    /// </summary>
    public enum SettingKind { Bool, Int, Float, Enum, String }
}
