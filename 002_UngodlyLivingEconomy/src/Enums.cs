using BepInEx.Configuration;

namespace UngodlyLivingEconomy
{
    /// <summary>Which MEC segment the economy coroutines run on.</summary>
    public enum MecSegmentChoice
    {
        /// <summary>
        /// The economy coroutines can run on the game-clock manual segment or on one of the
        /// standard MEC segments.
        /// </summary>
        GameClockManual,
        Update,
        SlowUpdate,
        RealtimeUpdate,
    }

    /// <summary>One economic event line.</summary>
    public struct EconEvent
    {
        public float Time;
        public string Text;
        /// <summary>
        /// Each economic event carries its time, its text and a severity.
        /// </summary>
        public int Severity;
    }
}

namespace UngodlyLivingEconomy
{
    /// <summary>Kind of a configuration setting.</summary>
    public enum SettingKind { Bool, Int, Float, Enum, Key }

    /// <summary>How much this mod writes to its log.</summary>
    public enum LogVerbosity
    {
        Off,
        Errors,
        Normal,
        Verbose,
    }

    /// <summary>What drives commodity prices.</summary>
    public enum PriceModel
    {
        Fixed,
        StockRatio,
        StockAndFlow,
    }

    /// <summary>How the settlement treats one commodity in its trading.</summary>
    public enum TradePolicy
    {
        /// <summary>
        /// Both caravan loops skip Ignore.
        /// </summary>
        Ignore,           // never traded
        SellSurplus,      // export what exceeds its own target
        BuyDeficit,       // import what it runs short of
        /// <summary>
        /// Exports go above the larger of the target and the reserve floor, and imports go below
        /// the target. Stock between the two is left alone.
        /// </summary>
        BuyAndSell,       // both directions around the same target
    }

    /// <summary>Where the on-screen economy panel sits.</summary>
    public enum OverlayCorner { TopLeft, TopRight, BottomLeft, BottomRight }

    /// <summary>When an economic rule fires.</summary>
    public enum RuleTrigger
    {
        OnGameStart,
        OnTick,
        OnShortage,
        OnSurplus,
        Manual,
    }

    /// <summary>How severe the unrest penalty on taxation is.</summary>
    public enum UnrestSeverity
    {
        /// <summary>
        /// Cosmetic leaves the tax factor unchanged. Mild, Standard and Harsh multiply it by 0.90,
        /// 0.75 and 0.50.
        /// </summary>
        Cosmetic,   // no penalty on taxation
        Mild,
        Standard,
        Harsh,
    }
}

namespace MEC
{
    public enum DebugInfoType
    {
        None,
        SeperateCoroutines,
        SeparateTags,
    }

    public enum Segment
    {
        Invalid = -1,
        Update = 0,
        LateUpdate = 1,
        SlowUpdate = 2,
        RealtimeUpdate = 3,
        EndOfFrame = 4,
        FixedUpdate = 5,
        LateFixedUpdate = 6,
        ManualTimeframe = 7,
    }

    public enum SingletonBehavior
    {
        Abort,
        Overwrite,
        Wait,
        AbortAndUnpause,
    }
}
