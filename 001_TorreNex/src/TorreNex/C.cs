/*
 * Defines every setting of the plugin as a static BepInEx ConfigEntry field on C and fills them
 * all in one pass through Build. Until Build has run once, every field still holds null. Build
 * first stores the ConfigFile in Cfg.File. It then makes one Cfg call per setting, passing a
 * section constant, a key string, a default, a display title, help text and, outside the General
 * section, a closing lambda. Each lambda reads the Value of other entries, so switches such as
 * EnablePlacement, ValidateSpawns, Director or MecEnabled chain into the settings under them.
 * Every lambda reads only entries assigned earlier in the same pass.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace TorreNex
{
    /// <summary>
    /// Every tunable setting this plugin owns, grouped into the sections the
    /// in-game configuration window shows, each with a plain-English explanation.
    /// </summary>
    public static class C
    {
        /// <summary>
        /// Section names passed as the first argument of the Cfg calls in Build, one constant per
        /// group of entries. The zero-padded two-digit prefix keeps plain ordinal string order
        /// equal to numeric order from 01 to 17; a section written as "100 - ..." would sort before
        /// "99 - ...". Editing one of these strings changes the section argument of every entry
        /// built with that constant.
        /// </summary>
        public const string SGeneral     = "01 - General";
        /// <summary>
        /// Shared by the eleven pacing entries, WaveDelay through StaggerWaveScale. Each of their
        /// lambdas reads EnablePacing and nothing else.
        /// </summary>
        public const string SPacing      = "02 - Wave Pacing";
        /// <summary>
        /// Shared by the twelve composition entries, from Composition down to LastWaveAppendMult.
        /// </summary>
        public const string SComposition = "03 - Wave Composition";
        /// <summary>
        /// Shared by the nineteen tier entries: four costs, three unlock waves, eight start and end
        /// weights, the ramp length, two per-wave caps and the boss-wave siege switch.
        /// </summary>
        public const string STiers       = "04 - Tier Balance";
        /// <summary>
        /// Shared by the seven boss entries, StageDivisor among them, although its help text also
        /// ties it to the stage counter.
        /// </summary>
        public const string SBoss        = "05 - Boss Rules";
        /// <summary>
        /// Shared by the seven front entries, FrontsMin through OneGoalPerFront. The declaration
        /// block labelled fronts and placement switches from this constant to SPlacement at
        /// Pattern.
        /// </summary>
        public const string SFronts      = "06 - Attack Fronts";
        /// <summary>
        /// Shared by the fourteen placement entries, from Pattern to FaceTownOnSpawn.
        /// </summary>
        public const string SPlacement   = "07 - Spawn Placement";
        /// <summary>
        /// Shared by the ten validation entries. Every one of them except ValidateSpawns also needs
        /// ValidateSpawns on for its lambda to return true.
        /// </summary>
        public const string SValidation  = "08 - Spawn Validation";
        /// <summary>
        /// Shared by the eight reinforcement entries, each of which is gated by
        /// EnableReinforcements alone.
        /// </summary>
        public const string SReinforce   = "09 - Reinforcements";
        /// <summary>
        /// Shared by the seven performance entries. Their lambdas either return true outright or
        /// read StaggeredSpawning or MinimapPings.
        /// </summary>
        public const string SPerf        = "10 - Performance";
        /// <summary>
        /// Shared by the thirteen director entries. Every one apart from Director itself checks
        /// that Director is not DirectorStrategy.Off.
        /// </summary>
        public const string SDirector    = "11 - Adaptive Director";
        /// <summary>
        /// Shared by ten entries declared in two separate blocks: the three global health fields,
        /// and the seven per-tier and difficulty fields that sit after the cross-mod block.
        /// </summary>
        public const string SScaling     = "12 - Enemy Scaling";
        /// <summary>
        /// Shared by the four endless entries, all built with lambdas that return true.
        /// </summary>
        public const string SEndless     = "13 - Endless Mode";
        /// <summary>
        /// Shared by the five coroutine entries; the four after MecEnabled have lambdas that read
        /// MecEnabled.
        /// </summary>
        public const string SMec         = "14 - Coroutines (MEC Pro)";
        /// <summary>
        /// Shared by the eight interface entries, all built with lambdas that return true.
        /// </summary>
        public const string SGui         = "15 - Interface";
        /// <summary>
        /// Shared by the five diagnostics entries. Only DiagCorner and DiagLogDirector have lambdas
        /// that read another entry.
        /// </summary>
        public const string SDiag        = "16 - Diagnostics";
        /// <summary>
        /// Shared by the five cross-mod entries, which are the last ones Build creates. Only the
        /// three strength entries depend on LinkEnable.
        /// </summary>
        public const string SLink        = "17 - Cross-Mod Link";

        // --- General -------------------------------------------------------
        public static ConfigEntry<bool> MasterEnable;
        /// <summary>
        /// None of these fields has an initializer, so each stays null until Build assigns it, and
        /// reading Value before then throws a NullReferenceException. EnableComposition is the
        /// first condition in the lambda of every composition and tier entry.
        /// </summary>
        public static ConfigEntry<bool> EnableComposition;
        /// <summary>
        /// Opens the lambda of every front, placement and validation entry. With it off, all
        /// thirty-one of those lambdas short-circuit to false.
        /// </summary>
        public static ConfigEntry<bool> EnablePlacement;
        /// <summary>
        /// Sole condition in the lambdas of all eight reinforcement entries.
        /// </summary>
        public static ConfigEntry<bool> EnableReinforcements;
        /// <summary>
        /// Sole condition in the lambdas of all eleven pacing entries.
        /// </summary>
        public static ConfigEntry<bool> EnablePacing;
        /// <summary>
        /// Sole condition in the lambdas of all seven boss entries.
        /// </summary>
        public static ConfigEntry<bool> EnableBossRules;
        /// <summary>
        /// Sole condition in the lambdas of all ten scaling entries, including the per-tier and
        /// difficulty multipliers declared further down.
        /// </summary>
        public static ConfigEntry<bool> EnableScaling;
        /// <summary>
        /// Typed by the LogVerbosity enum and built with Cfg.E, the same call every other
        /// enum-typed entry uses.
        /// </summary>
        public static ConfigEntry<LogVerbosity> LogLevel;

        // --- Pacing --------------------------------------------------------
        public static ConfigEntry<float> WaveDelay;
        /// <summary>
        /// Pairs with WaveDelay. Both accept 30f to 3600f, so nothing here keeps the boss countdown
        /// longer than the normal one.
        /// </summary>
        public static ConfigEntry<float> WaveDelayBoss;
        /// <summary>
        /// The only entry in the class whose span reaches below zero, from -60f to 60f.
        /// </summary>
        public static ConfigEntry<float> WaveDelayPerWave;
        /// <summary>
        /// Its 15f to 1800f span overlaps WaveDelay's, so a floor above the chosen normal countdown
        /// can be entered.
        /// </summary>
        public static ConfigEntry<float> WaveDelayMin;
        public static ConfigEntry<float> FirstWaveDelayMult;
        /// <summary>
        /// An int built with Cfg.I among float delays. A lower bound of 3 is the shortest campaign
        /// length it accepts.
        /// </summary>
        public static ConfigEntry<int>   EndWaveOverride;
        public static ConfigEntry<float> StaggerFirstMin;
        public static ConfigEntry<float> StaggerFirstMax;
        public static ConfigEntry<float> StaggerGroupMin;
        public static ConfigEntry<float> StaggerGroupMax;
        /// <summary>
        /// A fraction per wave, not seconds; the default 0.015 stands for 1.5 %.
        /// </summary>
        public static ConfigEntry<float> StaggerWaveScale;

        // --- Composition ---------------------------------------------------
        public static ConfigEntry<CompositionMode> Composition;
        /// <summary>
        /// Base, per-wave growth and curve shape together make up the threat budget curve. All
        /// three are gated by composition being enabled and not in Vanilla mode.
        /// </summary>
        public static ConfigEntry<float> BudgetBase;
        public static ConfigEntry<float> BudgetPerWave;
        public static ConfigEntry<float> BudgetExponent;
        /// <summary>
        /// One of four per-difficulty multipliers that share the 0.05f to 3f span; Hard defaults to
        /// 1 as the reference.
        /// </summary>
        public static ConfigEntry<float> BudgetMultEasy;
        public static ConfigEntry<float> BudgetMultMedium;
        public static ConfigEntry<float> BudgetMultHard;
        public static ConfigEntry<float> BudgetMultBrutal;
        /// <summary>
        /// The minimum and maximum squad counts are separate int entries. Their spans, 1 to 100 and
        /// 2 to 250, overlap, so a minimum above the maximum can be entered.
        /// </summary>
        public static ConfigEntry<int>   MinSquadsPerWave;
        public static ConfigEntry<int>   MaxSquadsPerWave;
        /// <summary>
        /// The key Build passes for this bool is KeepScriptedExtraForces, not the field name.
        /// </summary>
        public static ConfigEntry<bool>  AppendForcesEnabled;
        public static ConfigEntry<float> LastWaveAppendMult;

        // --- Tier balance --------------------------------------------------
        public static ConfigEntry<float> CostBasic;
        public static ConfigEntry<float> CostAdvanced;
        public static ConfigEntry<float> CostElite;
        public static ConfigEntry<float> CostSiege;
        /// <summary>
        /// Unlock waves are ints. Advanced accepts up to 100, while Elite and Siege accept up to
        /// 150.
        /// </summary>
        public static ConfigEntry<int>   UnlockAdvanced;
        public static ConfigEntry<int>   UnlockElite;
        public static ConfigEntry<int>   UnlockSiege;
        /// <summary>
        /// The start and end weights come in four pairs, one per tier, each limited to 0f to 20f.
        /// WeightRampWaves is the number of waves the help text places between the two ends.
        /// </summary>
        public static ConfigEntry<float> WeightBasicStart;
        public static ConfigEntry<float> WeightBasicEnd;
        public static ConfigEntry<float> WeightAdvancedStart;
        public static ConfigEntry<float> WeightAdvancedEnd;
        public static ConfigEntry<float> WeightEliteStart;
        public static ConfigEntry<float> WeightEliteEnd;
        public static ConfigEntry<float> WeightSiegeStart;
        public static ConfigEntry<float> WeightSiegeEnd;
        public static ConfigEntry<int>   WeightRampWaves;
        /// <summary>
        /// Zero lies inside both cap spans, and the siege help text treats 0 as removing siege
        /// squads.
        /// </summary>
        public static ConfigEntry<int>   MaxElitePerWave;
        public static ConfigEntry<int>   MaxSiegePerWave;
        public static ConfigEntry<bool>  SiegeOnlyOnBossWaves;

        // --- Boss rules ----------------------------------------------------
        public static ConfigEntry<int>  BossEveryNWaves;
        /// <summary>
        /// Accepts 1 to 8, so zero bosses per boss wave is outside its span. The help texts put
        /// turning bosses off on BossEveryNWaves = 0 instead.
        /// </summary>
        public static ConfigEntry<int>  BossesPerBossWave;
        public static ConfigEntry<bool> AllowBossRepeat;
        public static ConfigEntry<int>  FinalBossFromWave;
        public static ConfigEntry<bool> BossExemptFromCap;
        public static ConfigEntry<int>  BossEscortCount;
        /// <summary>
        /// Its lower bound is 1, whereas BossEveryNWaves accepts 0.
        /// </summary>
        public static ConfigEntry<int>  StageDivisor;

        // --- Fronts & placement --------------------------------------------
        public static ConfigEntry<int>   FrontsMin;
        /// <summary>
        /// The front count bounds are ints from 1 to 12, while FrontsPerWave is a float fraction
        /// per wave.
        /// </summary>
        public static ConfigEntry<int>   FrontsMax;
        public static ConfigEntry<float> FrontsPerWave;
        public static ConfigEntry<FrontSelection> FrontMode;
        /// <summary>
        /// The only front entry with a compound condition: its lambda is also false when FrontMode
        /// is Clustered.
        /// </summary>
        public static ConfigEntry<int>   FrontMinSeparation;
        public static ConfigEntry<GoalSelection> GoalMode;
        public static ConfigEntry<bool>  OneGoalPerFront;
        /// <summary>
        /// Pattern's value decides which of the geometry entries below get true from their lambdas.
        /// Each of those lambdas names the PlacementPattern values it applies to.
        /// </summary>
        public static ConfigEntry<PlacementPattern> Pattern;
        /// <summary>
        /// PatternRadius and RandomOffset apply to every pattern but Vanilla; PatternInnerRadius
        /// applies only to Ring.
        /// </summary>
        public static ConfigEntry<float> PatternRadius;
        public static ConfigEntry<float> PatternInnerRadius;
        /// <summary>
        /// Width applies to Square, Grid and WaveLine, but depth only to Square and Grid, so
        /// WaveLine shows a width without a depth.
        /// </summary>
        public static ConfigEntry<float> PatternSizeX;
        public static ConfigEntry<float> PatternSizeZ;
        /// <summary>
        /// GridSpacing serves both Grid and Spiral. ClusterCount and ClusterSpread serve only
        /// Cluster, and SpiralTightness serves only Spiral.
        /// </summary>
        public static ConfigEntry<float> GridSpacing;
        public static ConfigEntry<int>   ClusterCount;
        public static ConfigEntry<float> ClusterSpread;
        public static ConfigEntry<float> SpiralTightness;
        /// <summary>
        /// Read only by the Arc pattern, which is the default value of Pattern.
        /// </summary>
        public static ConfigEntry<float> ArcDegrees;
        public static ConfigEntry<float> RandomOffset;
        /// <summary>
        /// Counted in whole tiles, unlike the metre-based sizes around it.
        /// </summary>
        public static ConfigEntry<int>   BorderSearchRadius;
        /// <summary>
        /// Measured in metres. Zero is allowed, and the help text equates it with stock behaviour.
        /// </summary>
        public static ConfigEntry<float> MinSquadSeparation;
        public static ConfigEntry<bool>  FaceTownOnSpawn;

        // --- Validation ----------------------------------------------------
        public static ConfigEntry<bool>  ValidateSpawns;
        /// <summary>
        /// Each reject switch needs EnablePlacement and ValidateSpawns both on.
        /// </summary>
        public static ConfigEntry<bool>  RejectCliff;
        public static ConfigEntry<bool>  RejectWater;
        public static ConfigEntry<bool>  RejectBuilding;
        public static ConfigEntry<bool>  RejectNeutralZone;
        public static ConfigEntry<bool>  RejectPlayerTerritory;
        /// <summary>
        /// Setting this to 0 turns the ObstacleLayers lambda false, because that lambda requires a
        /// radius above 0f.
        /// </summary>
        public static ConfigEntry<float> ObstacleCheckRadius;
        /// <summary>
        /// The only string entry, built with Cfg.S. It holds layer names separated by commas.
        /// </summary>
        public static ConfigEntry<string> ObstacleLayers;
        /// <summary>
        /// An int from 1 to 200; its span starts at one attempt.
        /// </summary>
        public static ConfigEntry<int>   MaxPlacementAttempts;
        public static ConfigEntry<bool>  FallbackToVanillaPos;

        // --- Reinforcements ------------------------------------------------
        public static ConfigEntry<float> ReinforceInterval;
        /// <summary>
        /// The ints here count squads. The floats are seconds, except ReinforceCapFraction, which
        /// is a share between 0.1f and 1f.
        /// </summary>
        public static ConfigEntry<int>   ReinforcePerBatch;
        public static ConfigEntry<float> ReinforceBatchGap;
        public static ConfigEntry<float> ReinforceCapFraction;
        public static ConfigEntry<bool>  ReinforceAtFronts;
        public static ConfigEntry<float> ReinforceHoldAfterStart;
        /// <summary>
        /// The minimum and maximum attack delays share the 0f to 120f span as two separate entries.
        /// </summary>
        public static ConfigEntry<float> ReinforceAttackDelayMin;
        public static ConfigEntry<float> ReinforceAttackDelayMax;

        // --- Performance ---------------------------------------------------
        public static ConfigEntry<int>   MaxActiveSquadsOverride;
        /// <summary>
        /// Gate for SquadsPerFrame, FrameBudgetMs and MinGapBetweenSquads.
        /// </summary>
        public static ConfigEntry<bool>  StaggeredSpawning;
        public static ConfigEntry<int>   SquadsPerFrame;
        /// <summary>
        /// Measured in milliseconds, while the other timing entries in this class use seconds.
        /// </summary>
        public static ConfigEntry<float> FrameBudgetMs;
        public static ConfigEntry<float> MinGapBetweenSquads;
        /// <summary>
        /// Gate for MinimapPingLimit.
        /// </summary>
        public static ConfigEntry<bool>  MinimapPings;
        public static ConfigEntry<int>   MinimapPingLimit;

        // --- Adaptive director --------------------------------------------
        public static ConfigEntry<DirectorStrategy> Director;
        /// <summary>
        /// The floor accepts 0.2f to 1f and the ceiling accepts 1f to 4f. The two spans meet only
        /// at 1f, so within them the floor never exceeds the ceiling.
        /// </summary>
        public static ConfigEntry<float> DirMinScalar;
        public static ConfigEntry<float> DirMaxScalar;
        /// <summary>
        /// Both step sizes share 0.01f to 0.5f, with defaults of 0.08 up and 0.06 down.
        /// </summary>
        public static ConfigEntry<float> DirStepUp;
        public static ConfigEntry<float> DirStepDown;
        /// <summary>
        /// An int count of waves from 1 to 25.
        /// </summary>
        public static ConfigEntry<int>   DirWindow;
        /// <summary>
        /// Clear-time thresholds in seconds. Their spans, 10f to 1800f and 20f to 3600f, overlap.
        /// </summary>
        public static ConfigEntry<float> DirFastClear;
        public static ConfigEntry<float> DirSlowClear;
        public static ConfigEntry<float> DirLossWeight;
        /// <summary>
        /// Three independent bools that pick which levers the director may use. By default wave
        /// size and timing are on and health is off.
        /// </summary>
        public static ConfigEntry<bool>  DirAffectsBudget;
        public static ConfigEntry<bool>  DirAffectsHealth;
        public static ConfigEntry<bool>  DirAffectsPacing;
        public static ConfigEntry<bool>  DirResetOnNewGame;

        // --- Enemy scaling -------------------------------------------------
        public static ConfigEntry<float> HealthMultGlobal;
        public static ConfigEntry<float> HealthPerWave;
        public static ConfigEntry<float> HealthMultCap;

        // --- Cross-mod link (Ungodly Reignfall AI / Ungodly Living Economy) ---
        public static ConfigEntry<bool>  LinkEnable;
        public static ConfigEntry<bool>  LinkPublish;
        public static ConfigEntry<float> LinkAiToWaves;
        public static ConfigEntry<float> LinkEconToWaves;
        public static ConfigEntry<float> LinkMaxEffect;

        // --- Enemy scaling per tier ---------------------------------------
        public static ConfigEntry<float> HealthBasic;
        /// <summary>
        /// The per-tier health fields are declared after the cross-mod block but built right after
        /// HealthMultCap under SScaling. With no field initializers, declaration order changes
        /// nothing about behaviour.
        /// </summary>
        public static ConfigEntry<float> HealthAdvanced;
        public static ConfigEntry<float> HealthElite;
        public static ConfigEntry<float> HealthSiege;
        public static ConfigEntry<float> HealthBoss;
        /// <summary>
        /// The difficulty modifiers default to 0.8 and 1.5. Easy accepts 0.1f to 2f and Brutal 0.1f
        /// to 5f.
        /// </summary>
        public static ConfigEntry<float> EasyModifier;
        public static ConfigEntry<float> BrutalModifier;

        // --- Endless -------------------------------------------------------
        public static ConfigEntry<float> EndlessBudgetGrowth;
        /// <summary>
        /// Zero lies inside this int's span of 0 to 50.
        /// </summary>
        public static ConfigEntry<int>   EndlessBossEveryN;
        /// <summary>
        /// The endless counterpart of WaveDelayMin, with a 30f to 1800f span and a default of 300
        /// instead of 240.
        /// </summary>
        public static ConfigEntry<float> EndlessDelayFloor;
        public static ConfigEntry<int>   EndlessSquadCapBonus;

        // --- MEC Pro -------------------------------------------------------
        public static ConfigEntry<bool>  MecEnabled;
        /// <summary>
        /// Enum MecSegmentChoice, defaulting to GameClockManual.
        /// </summary>
        public static ConfigEntry<MecSegmentChoice> MecSegment;
        /// <summary>
        /// The default 0.142857 is 1/7 to six places, which is about seven ticks a second.
        /// </summary>
        public static ConfigEntry<float> MecSlowUpdateRate;
        public static ConfigEntry<bool>  MecProfilerTags;
        public static ConfigEntry<bool>  MecKillOnReset;

        // --- Interface -----------------------------------------------------
        public static ConfigEntry<KeyCode> GuiKey;
        /// <summary>
        /// A float scale from 0.6f to 2.5f. Width and height are int pixel sizes taken before
        /// scaling.
        /// </summary>
        public static ConfigEntry<float>   GuiScale;
        public static ConfigEntry<int>     GuiWidth;
        public static ConfigEntry<int>     GuiHeight;
        public static ConfigEntry<bool>    GuiShowExplanations;
        public static ConfigEntry<bool>    GuiShowStatus;
        public static ConfigEntry<bool>    GuiPauseWhenOpen;
        public static ConfigEntry<bool>    GuiAutoSave;

        // --- Diagnostics ---------------------------------------------------
        public static ConfigEntry<bool>  DiagOverlay;
        /// <summary>
        /// An OverlayCorner enum whose lambda reads DiagOverlay.
        /// </summary>
        public static ConfigEntry<OverlayCorner> DiagCorner;
        public static ConfigEntry<bool>  DiagLogSpawns;
        public static ConfigEntry<bool>  DiagLogComposition;
        public static ConfigEntry<bool>  DiagLogDirector;

        /// <summary>
        /// Creates the entries in one straight pass with no branching and assigns each field
        /// declared above exactly once. Order matters in two ways. Cfg.File is set before any Cfg
        /// call, and each lambda reads only fields assigned earlier in the pass, so even a lambda
        /// evaluated during Build finds none of them null. Moving an entry above one that its
        /// lambda reads would break that guarantee. Calling Build a second time replaces every
        /// field with the result of a new Cfg call.
        /// </summary>
        public static void Build(ConfigFile file)
        {
            // Assigned first, so Cfg.File already holds this file when the first Cfg call below
            // runs.
            Cfg.File = file;

            // The eight General entries are the only calls in Build made without a trailing
            // lambda. No lambda in Build reads MasterEnable, so switching it off does not change
            // what any other entry's lambda returns.
            MasterEnable = Cfg.B(SGeneral, "MasterEnable", true,
                "Master Enable",
                "The single on/off switch for the whole mod. Turn this OFF and Reignfall goes back to " +
                "its stock invasion system exactly as shipped — no waves are changed, nothing is " +
                "repositioned, nothing is rescaled. Useful when you want to compare modded and vanilla " +
                "runs back-to-back.");

            // Cfg receives the key string, here EnhancedComposition, and the field name is
            // separate from it. Renaming the field leaves the key untouched, and editing the key
            // does not rename the field.
            EnableComposition = Cfg.B(SGeneral, "EnhancedComposition", true,
                "Enhanced Wave Composition",
                "Replaces the stock 'how many of each unit type shows up' maths with the budget system in " +
                "section 03. With this OFF the mod still repositions and paces waves, but the army that " +
                "arrives is exactly the one vanilla would have built.");

            // Both this help text and the PatternRadius help quote the same 5-metre stock scatter.
            EnablePlacement = Cfg.B(SGeneral, "EnhancedPlacement", true,
                "Enhanced Spawn Placement",
                "Takes over where enemies physically appear on the map edge. Vanilla drops squads in a " +
                "blind 5-metre blob and never checks what is underneath, so troops can land inside cliffs, " +
                "in water, or on top of your own walls. With this ON every spawn point is pattern-placed " +
                "and validated first.");

            // The help text refers to section 09, which is the number in the SReinforce constant.
            // Renumbering the section constants leaves such references in the help strings
            // unchanged.
            EnableReinforcements = Cfg.B(SGeneral, "EnhancedReinforcements", true,
                "Enhanced Reinforcements",
                "Controls the trickle of extra squads that arrive mid-battle once earlier ones die. " +
                "Vanilla refills the battlefield instantly the moment a slot opens; with this ON " +
                "reinforcements arrive in paced batches you control in section 09, which feels like a " +
                "real siege instead of enemies teleporting in.");

            // The 900 and 1200 seconds quoted here are the defaults of WaveDelay and
            // WaveDelayBoss.
            EnablePacing = Cfg.B(SGeneral, "EnhancedPacing", true,
                "Enhanced Wave Pacing",
                "Lets section 02 control the countdown between waves. OFF keeps the stock 900-second gap " +
                "(1200 before a boss). Turn this ON if the stock build-up phase feels too long or too " +
                "short for how you like to play.");

            // The stock rhythm quoted here, a boss every third wave and one at a time, equals the
            // defaults of BossEveryNWaves (3) and BossesPerBossWave (1).
            EnableBossRules = Cfg.B(SGeneral, "EnhancedBossRules", true,
                "Enhanced Boss Rules",
                "Lets section 05 change how often bosses appear and how many show up. OFF keeps the stock " +
                "'boss every 3rd wave, one at a time' rhythm.");

            // The x0.8 and x1.5 quoted here are the defaults of EasyModifier and BrutalModifier.
            EnableScaling = Cfg.B(SGeneral, "EnhancedScaling", true,
                "Enhanced Enemy Scaling",
                "Lets section 12 adjust invader health. OFF keeps stock health exactly, including the " +
                "stock Easy (x0.8) and Brutal (x1.5) modifiers.");

            // Defaults to LogVerbosity.Normal. The help text describes four levels by the names
            // the enum uses.
            LogLevel = Cfg.E(SGeneral, "LogLevel", LogVerbosity.Normal,
                "Log Detail",
                "How chatty the mod is in the BepInEx console and LogOutput.log. 'Normal' reports wave " +
                "composition and any problems. 'Verbose' also reports every single spawn placement and " +
                "director decision — great for tuning, noisy for normal play. 'Errors' only speaks up " +
                "when something actually goes wrong. 'Off' stays silent.");

            // ---- Pacing ----
            WaveDelay = Cfg.F(SPacing, "WaveDelaySeconds", 900f, 30f, 3600f, "Seconds Between Waves",
                "Your build-and-recruit breathing room between normal waves. Stock Reignfall gives you 900 " +
                "seconds (15 minutes). Lower it for a tense, cash-strapped game where you never quite finish " +
                "your walls; raise it if you like fully preparing before each assault.",
                () => EnablePacing.Value);

            // The default of 1200 is 300 seconds above WaveDelay's 900. Both accept 30f to 3600f,
            // so the boss countdown can also be set shorter than the normal one.
            WaveDelayBoss = Cfg.F(SPacing, "BossWaveDelaySeconds", 1200f, 30f, 3600f, "Seconds Before A Boss Wave",
                "The longer countdown you get before a boss shows up. Stock is 1200 seconds (20 minutes). " +
                "This is your window to mass troops and repair — shrink it and bosses will start catching " +
                "you half-ready.",
                () => EnablePacing.Value);

            // At the default of -12, a 900-second countdown needs (900 - 240) / 12 = 55 waves of
            // change to reach WaveDelayMin's default floor.
            WaveDelayPerWave = Cfg.F(SPacing, "DelayChangePerWave", -12f, -60f, 60f, "Countdown Change Per Wave",
                "Seconds added to (positive) or shaved off (negative) the countdown with every wave that " +
                "passes. The default of -12 means each wave arrives twelve seconds sooner than the last, so " +
                "the siege slowly tightens its grip instead of staying at one fixed rhythm all game. Set to " +
                "0 for a constant, predictable timer.",
                () => EnablePacing.Value);

            // Its span overlaps WaveDelay's 30f to 3600f, so the floor can be entered above the
            // normal countdown.
            WaveDelayMin = Cfg.F(SPacing, "MinimumWaveDelay", 240f, 15f, 1800f, "Shortest Possible Countdown",
                "A hard floor so the 'Countdown Change Per Wave' setting can never squeeze the gap down to " +
                "nothing. Even in a very long endless run you will always get at least this many seconds to " +
                "rebuild. Raise it if late-game endless becomes unplayable, lower it if you want a true " +
                "pressure-cooker.",
                () => EnablePacing.Value);

            // A multiplier rather than seconds. Applied to the default 900, the suggested 2 gives
            // 1800 and 0.25 gives 225, and both suggestions lie inside the 0.1f to 5f span.
            FirstWaveDelayMult = Cfg.F(SPacing, "FirstWaveDelayMultiplier", 1f, 0.1f, 5f, "First Wave Countdown Multiplier",
                "Multiplies only the very first countdown of a new game. Set it to 2 for a relaxed opening " +
                "that lets you lay out a proper town before anyone attacks, or 0.25 if you already know " +
                "your opening build and want to skip the quiet part.",
                () => EnablePacing.Value);

            // An int from 3 to 200. FinalBossFromWave's default of 12 and WeightRampWaves' default
            // of 14 sit just below this default of 15.
            EndWaveOverride = Cfg.I(SPacing, "FinalWaveNumber", 15, 3, 200, "Final Wave (Campaign Length)",
                "Which wave counts as the last one before you win and the game offers endless mode. Stock is " +
                "15. Raise it for a longer campaign with a deeper difficulty curve; lower it for a quick " +
                "session. Note that boss waves are still placed by section 05, so a longer campaign " +
                "naturally contains more bosses.",
                () => EnablePacing.Value);

            // The minimum and maximum for the leading group are independent entries with the same
            // 0f to 300f span, so either can end up the larger. Their defaults of 5 and 10 match
            // the stock range quoted.
            StaggerFirstMin = Cfg.F(SPacing, "FirstGroupDelayMin", 5f, 0f, 300f, "First Group Attack Delay (Min)",
                "After a wave lands on the map edge, the leading group waits this long before marching on " +
                "your town. Stock rolls somewhere between 5 and 10 seconds. A longer delay gives you time to " +
                "spot them on the minimap and reposition; a shorter one means they are moving before you " +
                "have finished reading the warning.",
                () => EnablePacing.Value);

            // Registered separately from the minimum above, and Build never compares the two.
            StaggerFirstMax = Cfg.F(SPacing, "FirstGroupDelayMax", 10f, 0f, 300f, "First Group Attack Delay (Max)",
                "Upper end of the random roll for the leading group's hesitation. Keep this above the Min " +
                "value — if you set it lower the mod quietly swaps the two so the roll still works.",
                () => EnablePacing.Value);

            // The follow-up defaults of 30 and 60 sit inside a 0f to 600f span, twice the span of
            // the leading-group pair. Setting both to 0 is within range.
            StaggerGroupMin = Cfg.F(SPacing, "FollowUpGroupDelayMin", 30f, 0f, 600f, "Follow-Up Group Delay (Min)",
                "Each additional attack front holds back a bit longer than the one before it, so the " +
                "assault arrives in punches rather than one giant blob. Stock adds 30 to 60 seconds per " +
                "front. Shrink this and every front hits you at once — far deadlier. Set both this and the " +
                "Max to 0 for a simultaneous all-out assault.",
                () => EnablePacing.Value);

            // The default of 60 is double the minimum's 30, which leaves a 30-second spread
            // between the two ends.
            StaggerGroupMax = Cfg.F(SPacing, "FollowUpGroupDelayMax", 60f, 0f, 600f, "Follow-Up Group Delay (Max)",
                "Upper end of the random gap between attack fronts. Wide gaps between Min and Max make each " +
                "wave feel unpredictable; narrow gaps make the rhythm something you can learn and plan around.",
                () => EnablePacing.Value);

            // A per-wave fraction from 0f to 0.2f. The default 0.015 is the 1.5 % quoted, and the
            // upper bound equals 20 % per wave.
            StaggerWaveScale = Cfg.F(SPacing, "GroupDelayShrinkPerWave", 0.015f, 0f, 0.2f, "Group Delay Shrink Per Wave",
                "Tightens the gaps between attack fronts as the campaign goes on, as a fraction per wave. At " +
                "the default 0.015 the fronts arrive about 1.5% closer together each wave, so by wave 15 " +
                "the enemy is noticeably better coordinated than on wave 1. Set to 0 to keep the same " +
                "spacing all game.",
                () => EnablePacing.Value);

            // ---- Composition ----
            Composition = Cfg.E(SComposition, "CompositionMode", CompositionMode.BudgetCurve,
                "Composition Mode",
                "How the mod decides which army shows up.\n" +
                "• Vanilla — use Reignfall's own stock formula untouched.\n" +
                "• BudgetCurve — the mod spends a 'threat budget' on units, buying stronger tiers as the " +
                "budget grows. Smoother and far more tunable.\n" +
                "• Hybrid — start from the stock formula, then top it up with budget spending. Keeps the " +
                "familiar vanilla shape while letting you dial the pressure.",
                () => EnableComposition.Value);

            // The lambda needs both conditions. With EnableComposition off, the && stops before
            // Composition is read; with Composition at CompositionMode.Vanilla, it returns false.
            // By the help text's example, a budget of 6 divided by a CostBasic of 1 gives six
            // Basic squads.
            BudgetBase = Cfg.F(SComposition, "ThreatBudgetBase", 6f, 1f, 200f, "Starting Threat Budget",
                "How much 'army value' the enemy can afford on wave 1. Each unit tier has a cost in section 04, so a budget of 6 with Basic units costing 1 buys roughly six basic squads. Raise this for a brutal opening; lower it for a gentle start.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // A float from 0f to 50f, so zero growth per wave is inside the span. Every later
            // composition and tier entry repeats the same two-part lambda, except the two
            // scripted-force entries.
            BudgetPerWave = Cfg.F(SComposition, "ThreatBudgetPerWave", 3.2f, 0f, 50f, "Budget Gained Per Wave",
                "How much bigger the enemy's spending power gets with every wave. This is the single most " +
                "important difficulty dial in the mod — it is the slope of the whole campaign. Small " +
                "increases make a long grind; large ones make waves escalate fast and force you to expand " +
                "aggressively.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // A value of 1.0 is the straight-line case. The default of 1.08 sits just above it,
            // within a span of 0.5f to 2.5f.
            BudgetExponent = Cfg.F(SComposition, "BudgetCurveShape", 1.08f, 0.5f, 2.5f, "Budget Curve Shape",
                "Bends the growth curve. 1.0 is a straight line — steady, predictable growth. Above 1.0 the " +
                "late waves grow much faster than the early ones (a classic 'the walls are closing in' " +
                "curve). Below 1.0 front-loads the difficulty so the opening is rough but the late game " +
                "plateaus.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Easy (0.45), Medium (0.72), Hard (1) and Brutal (1.35) all share 0.05f to 3f. Read
            // against Hard, Easy gives 45 % of its budget and Brutal 135 %.
            BudgetMultEasy = Cfg.F(SComposition, "BudgetMultiplierEasy", 0.45f, 0.05f, 3f, "Budget Multiplier — Easy",
                "Scales the whole threat budget when you are playing on Easy. The default 0.45 means Easy " +
                "waves field a little under half the army a Hard wave would. Nudge this up if Easy has " +
                "become boring without wanting to jump a whole difficulty.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Medium's default of 0.72 sits 0.27 above Easy's and 0.28 below Hard's.
            BudgetMultMedium = Cfg.F(SComposition, "BudgetMultiplierMedium", 0.72f, 0.05f, 3f, "Budget Multiplier — Medium",
                "Scales the threat budget on Medium. Sits between Easy and Hard by default. This is the " +
                "dial to touch if Medium feels like the right *pace* but the wrong *size* of army.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The 1.0 reference that the other three multipliers are read against.
            BudgetMultHard = Cfg.F(SComposition, "BudgetMultiplierHard", 1f, 0.05f, 3f, "Budget Multiplier — Hard",
                "Scales the threat budget on Hard. This is the reference difficulty at 1.0, so the other " +
                "three multipliers are best read relative to this one.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The help text links this to BrutalModifier (default 1.5) in SScaling, a separate
            // entry built much later in Build.
            BudgetMultBrutal = Cfg.F(SComposition, "BudgetMultiplierBrutal", 1.35f, 0.05f, 3f, "Budget Multiplier — Brutal",
                "Scales the threat budget on Brutal. Remember Brutal ALSO gives every invader 50% more " +
                "health by default (section 12), so raising this compounds with that and gets punishing " +
                "very quickly.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // An int from 1 to 100 with a default of 3. Its span overlaps MaximumSquadsPerWave's
            // span of 2 to 250, so a minimum above the maximum can be entered.
            MinSquadsPerWave = Cfg.I(SComposition, "MinimumSquadsPerWave", 3, 1, 100, "Minimum Squads Per Wave",
                "No wave will ever be smaller than this, even on Easy at wave 1 with a tiny budget. Stops " +
                "the opening waves from feeling like nothing happened.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The default is 48, and the lower bound of 2 is the smallest ceiling accepted.
            MaxSquadsPerWave = Cfg.I(SComposition, "MaximumSquadsPerWave", 48, 2, 250, "Maximum Squads Per Wave",
                "A hard ceiling on how many squads one wave can contain, counting the ones that wait " +
                "offscreen as reinforcements. This is a performance guard rail as much as a balance one — " +
                "every squad spawns a full group of individual soldiers, so very high numbers will cost " +
                "you frames on a 32-bit build.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Gated by EnableComposition alone, so unlike the budget entries it stays enabled in
            // Vanilla composition mode.
            AppendForcesEnabled = Cfg.B(SComposition, "KeepScriptedExtraForces", true,
                "Keep Scripted Extra Forces",
                "Reignfall's designers attached hand-picked bonus squads to certain waves. Leave this ON to " +
                "keep those scripted surprises intact; turn it OFF if you want a completely procedural " +
                "campaign with no authored spikes.",
                () => EnableComposition.Value);

            // Uses the same single-switch lambda as KeepScriptedExtraForces. Its span of 0 to 4
            // covers the help text's examples of 0, 1.0 and 2.0.
            LastWaveAppendMult = Cfg.F(SComposition, "FinalWaveBonusMultiplier", 1f, 0f, 4f, "Final Wave Bonus Multiplier",
                "Scales the special extra squads the game piles onto the final wave for a grand finale. 1.0 " +
                "keeps the stock amount (which already varies by difficulty), 0 removes the finale bonus " +
                "entirely, and 2.0 doubles it for a genuinely desperate last stand.",
                () => EnableComposition.Value);

            // ---- Tier balance ----
            CostBasic   = Cfg.F(STiers, "CostBasic",   1f, 0.1f, 50f, "Budget Cost — Basic",
                "How much of the threat budget one Basic squad eats. Everything else is priced relative to " +
                "this, so treat it as your unit of currency. Lowering it floods the map with cheap bodies; " +
                "raising it makes basics a rare filler unit.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // All costs share 0.1f to 50f. The defaults of 1, 2, 4 and 5 price Advanced at twice a
            // Basic squad, Elite at four times and Siege at five times.
            CostAdvanced = Cfg.F(STiers, "CostAdvanced", 2f,   0.1f, 50f, "Budget Cost — Advanced",
                "Price of one Advanced squad. At the default of 2 the enemy trades two basics for one " +
                "advanced. Drop it and mid-tier troops show up much earlier and in bulk.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Against the default starting budget of 6, one Elite at cost 4 leaves 6 - 4 = 2.
            CostElite   = Cfg.F(STiers, "CostElite",   4f, 0.1f, 50f, "Budget Cost — Elite",
                "Price of one Elite squad — the hard-hitting professional troops. Cheap elites will wreck " +
                "an unprepared town, so lower this only if you have the archers and walls to back it up.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // At 5, Siege is the dearest of the default costs.
            CostSiege   = Cfg.F(STiers, "CostSiege",   5f, 0.1f, 50f, "Budget Cost — Siege",
                "Price of one Siege squad. Siege units are the wall-breakers; making them cheap turns every " +
                "wave into a demolition job and punishes turtling hard.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The unlock waves default to 2, 5 and 6. Advanced accepts 1 to 100, while Elite and
            // Siege accept 1 to 150.
            UnlockAdvanced = Cfg.I(STiers, "UnlockWaveAdvanced", 2,  1, 100, "First Wave With Advanced Units",
                "The earliest wave on which Advanced squads may appear at all, no matter how big the budget " +
                "is. Push this later for a gentler ramp that lets you learn the basics first.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The default of 5 equals the stock wave quoted in the help text.
            UnlockElite = Cfg.I(STiers, "UnlockWaveElite", 5,  1, 150, "First Wave With Elite Units",
                "The earliest wave that can field Elites. Stock Reignfall starts mixing them in around wave " +
                "5. Delay this if the mid-game difficulty spike is catching you out.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The default of 6 is one wave after Elite's.
            UnlockSiege = Cfg.I(STiers, "UnlockWaveSiege", 6,  1, 150, "First Wave With Siege Units",
                "The earliest wave that can bring wall-breaking siege equipment. Set this high if you want " +
                "a long, comfortable period where your walls actually hold.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The early defaults are 10, 2, 0.5 and 0.25, which sum to 12.75. The late defaults
            // are 2.5, 6, 5 and 3, which sum to 16.5. Every weight accepts 0f to 20f.
            WeightBasicStart   = Cfg.F(STiers, "WeightBasicEarly",    10f, 0f, 20f, "Basic Unit Preference — Early Game",
                "How strongly the enemy favours Basic squads on wave 1, relative to the other tiers. These " +
                "weights are a tug-of-war: whichever tier has the highest weight gets picked most often when " +
                "the budget allows it.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The late Basic weight of 2.5 is a quarter of the early 10.
            WeightBasicEnd     = Cfg.F(STiers, "WeightBasicLate",      2.5f, 0f, 20f, "Basic Unit Preference — Late Game",
                "How strongly Basic squads are favoured once the campaign has fully ramped. Dropping well " +
                "below the early value (as it does by default) is what makes late waves feel like a " +
                "professional army rather than a peasant mob.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Advanced triples from 2 early to 6 late.
            WeightAdvancedStart= Cfg.F(STiers, "WeightAdvancedEarly",  2f, 0f, 20f, "Advanced Unit Preference — Early Game",
                "Early-game appetite for Advanced squads. Raise this for a campaign that skips the peasant " +
                "phase and opens with real soldiers.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // At 6, this is the largest late default among the four tiers.
            WeightAdvancedEnd  = Cfg.F(STiers, "WeightAdvancedLate", 6f, 0f, 20f, "Advanced Unit Preference — Late Game",
                "Late-game appetite for Advanced squads. By default these become the backbone of the enemy " +
                "army once basics fade out.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Elite rises tenfold, from 0.5 to 5.
            WeightEliteStart   = Cfg.F(STiers, "WeightEliteEarly",    0.5f, 0f, 20f, "Elite Unit Preference — Early Game",
                "Early-game appetite for Elites. Kept very low by default so an unlucky roll cannot end your " +
                "run on wave 5.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The late Elite default of 5 is second only to Advanced's 6.
            WeightEliteEnd     = Cfg.F(STiers, "WeightEliteLate",      5f, 0f, 20f, "Elite Unit Preference — Late Game",
                "Late-game appetite for Elites. This is the main reason late waves hurt — turn it down if " +
                "the endgame is overwhelming you, up if it has become routine.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // At 0.25, Siege has the lowest early default.
            WeightSiegeStart   = Cfg.F(STiers, "WeightSiegeEarly",    0.25f, 0f, 20f, "Siege Unit Preference — Early Game",
                "Early-game appetite for wall-breakers. Very low by default so your first walls are worth " +
                "building.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Siege rises twelvefold, from 0.25 to 3.
            WeightSiegeEnd     = Cfg.F(STiers, "WeightSiegeLate",      3f, 0f, 20f, "Siege Unit Preference — Late Game",
                "Late-game appetite for wall-breakers. Crank this up if you want fortifications to be a " +
                "delaying tactic rather than a permanent answer.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The default of 14 is one less than FinalWaveNumber's default of 15, so at defaults
            // the two do not match as the help text suggests.
            WeightRampWaves    = Cfg.I(STiers, "PreferenceRampWaves",  14, 1, 200, "Waves To Reach Late-Game Mix",
                "How many waves it takes to slide from the 'early game' preferences to the 'late game' ones. " +
                "Short ramps mean the army transforms fast; long ramps give a slow, cinematic escalation. " +
                "Matching this to your Final Wave number gives a curve that peaks exactly at the finale.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // An int from 0 to 60 with a default of 10.
            MaxElitePerWave    = Cfg.I(STiers, "MaxElitesPerWave",      10, 0, 60, "Elite Cap Per Wave",
                "The most Elite squads that can appear in any single wave, whatever the budget says. A " +
                "safety valve against a run of unlucky rolls producing an unwinnable wall of elites.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // The default of 8 is two above the stock Brutal cap of 6 quoted here, and 0 lies
            // inside the 0 to 60 span.
            MaxSiegePerWave    = Cfg.I(STiers, "MaxSiegePerWave",        8, 0, 60, "Siege Cap Per Wave",
                "The most Siege squads that can appear in one wave. Stock Reignfall caps siege at 6 on " +
                "Brutal; this is the mod's equivalent limiter. Set to 0 to remove siege units from the game " +
                "entirely.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // Defaults to false. It uses the same two-part composition lambda as the other tier
            // entries, even though it concerns boss waves.
            SiegeOnlyOnBossWaves = Cfg.B(STiers, "SiegeOnlyOnBossWaves", false,
                "Restrict Siege To Boss Waves",
                "When ON, wall-breakers only turn up alongside a boss. This creates a clear rhythm: normal " +
                "waves test your army, boss waves test your walls. Leave OFF for siege to appear on any " +
                "wave once unlocked.",
                () => EnableComposition.Value && Composition.Value != CompositionMode.Vanilla);

            // ---- Boss rules ----
            BossEveryNWaves = Cfg.I(SBoss, "BossEveryNWaves", 3,  0, 50, "Boss Every N Waves",
                "How often a boss leads the assault. Stock is every 3rd wave. Set to 2 for relentless boss " +
                "pressure, 5 for rare set-piece events, or 0 to remove bosses from normal waves entirely " +
                "(the final-wave boss is controlled separately).",
                () => EnableBossRules.Value);

            // An int from 1 to 8, so zero bosses per boss wave is outside its span.
            BossesPerBossWave = Cfg.I(SBoss, "BossesPerBossWave", 1, 1, 8, "Bosses Per Boss Wave",
                "How many bosses arrive together on a boss wave. Two or more at once is a genuinely " +
                "different fight — you cannot focus-fire your way out of it, and you will need to split " +
                "your army or kite. Escalate this carefully.",
                () => EnableBossRules.Value);

            // Defaults to false, which the help text calls the stock behaviour.
            AllowBossRepeat = Cfg.B(SBoss, "AllowBossRepeats", false,
                "Allow Repeat Bosses",
                "OFF (stock behaviour) means the game works through its roster before any boss returns, so " +
                "you get variety. ON lets the same boss show up again immediately — handy in long endless " +
                "runs where you have already seen everyone.",
                () => EnableBossRules.Value);

            // The default of 12 has a 1 to 200 span. In the default 15-wave campaign, waves 12
            // through 15 make four locked-in waves.
            FinalBossFromWave = Cfg.I(SBoss, "FinalBossLockInWave", 12, 1, 200, "Final Boss Locks In At Wave",
                "From this wave onward the campaign always sends its designated final boss instead of " +
                "rolling a random one, so the ending is the intended showdown. Stock locks in at wave 12. " +
                "This has no effect once you are in endless mode.",
                () => EnableBossRules.Value);

            // Defaults to true, matching the vanilla exemption described in the help text.
            BossExemptFromCap = Cfg.B(SBoss, "BossesIgnoreSquadCap", true,
                "Bosses Ignore The Squad Cap",
                "Keeps bosses exempt from the limit on simultaneously active squads, exactly as vanilla " +
                "does, so a boss always deploys immediately instead of queueing behind regular troops. " +
                "Turning this OFF can make a boss arrive late and alone, which is easier but feels " +
                "anticlimactic.",
                () => EnableBossRules.Value);

            // Ranges from 0 to 20, and the default of 0 is what the help text equates with stock.
            BossEscortCount = Cfg.I(SBoss, "BossEscortSquads", 0, 0, 20, "Bonus Boss Escort Squads",
                "Extra squads added on top of the normal wave, spawned right next to the boss as a " +
                "bodyguard. Stock Reignfall gives bosses no dedicated escort. Even 2 or 3 makes bosses far " +
                "harder to snipe, because you have to chew through the guard first.",
                () => EnableBossRules.Value);

            // Its lower bound is 1 where BossEveryNWaves allows 0. Both default to 3, as the help
            // text recommends.
            StageDivisor = Cfg.I(SBoss, "WavesPerStage", 3, 1, 50, "Waves Per Stage",
                "How many waves make up one 'stage' for the on-screen stage counter and for the stock " +
                "siege-unit allowance. Keep this equal to 'Boss Every N Waves' unless you specifically " +
                "want the stage banner and the boss rhythm to disagree.",
                () => EnableBossRules.Value);

            // ---- Fronts & placement ----
            FrontsMin = Cfg.I(SFronts, "AttackFrontsMin", 2, 1, 12, "Attack Fronts (Min)",
                "The fewest separate directions an assault can come from. Stock rolls 2 to 4. Setting both " +
                "Min and Max to 1 creates a single massive column — easy to meet with one army, brutal if " +
                "you misjudge where it lands.",
                () => EnablePlacement.Value);

            // The minimum and maximum front counts both accept 1 to 12 and are separate entries.
            // Their defaults of 2 and 4 match the stock roll quoted.
            FrontsMax = Cfg.I(SFronts, "AttackFrontsMax", 4, 1, 12, "Attack Fronts (Max)",
                "The most separate directions an assault can come from. High numbers split the enemy into " +
                "small packets but force you to defend everywhere at once, which is the classic way to " +
                "break a turtle player.",
                () => EnablePlacement.Value);

            // At 0.08 per wave, one whole extra front builds up every 1 / 0.08 = 12.5 waves, the
            // roughly twelve that the help text gives.
            FrontsPerWave = Cfg.F(SFronts, "ExtraFrontsPerWave", 0.08f, 0f, 1f, "Extra Fronts Per Wave",
                "Slowly adds more simultaneous attack directions as the campaign progresses. At the default " +
                "0.08 you gain roughly one extra front every twelve waves, so late-game sieges surround you " +
                "rather than queueing up politely. Set to 0 to keep the front count constant.",
                () => EnablePlacement.Value);

            // Defaults to FrontSelection.MaxSpread. FrontMinSeparation's lambda reads this value.
            FrontMode = Cfg.E(SFronts, "FrontSelectionMode", FrontSelection.MaxSpread,
                "Front Selection Mode",
                "How the mod chooses which stretches of map edge the enemy uses.\n" +
                "• Vanilla — pure random, same as stock.\n" +
                "• MaxSpread — pushes fronts as far apart as possible so you are attacked from genuinely " +
                "different sides.\n" +
                "• Clustered — groups fronts near each other for one concentrated hammer blow.\n" +
                "• RoadBiased — favours edges connected to roads, so attacks follow the natural approaches.\n" +
                "• OppositeSides — deliberately picks facing edges to catch you in a pincer.",
                () => EnablePlacement.Value);

            // With EnablePlacement on, this lambda gives false when FrontMode is Clustered and
            // true for any other mode. A separation of 0 tiles is inside the span.
            FrontMinSeparation = Cfg.I(SFronts, "FrontMinSeparationTiles", 5, 0, 60, "Minimum Tiles Between Fronts",
                "Stops two 'separate' attack fronts from landing on top of each other. Raise it to guarantee " +
                "genuinely distinct threats; lower it if you want fronts that can merge into one heavy push. " +
                "Ignored in Clustered mode.",
                () => EnablePlacement.Value && FrontMode.Value != FrontSelection.Clustered);

            // Defaults to GoalSelection.NearestToFront, and the lambda is gated by EnablePlacement
            // alone.
            GoalMode = Cfg.E(SFronts, "TargetBuildingMode", GoalSelection.NearestToFront,
                "Target Building Mode",
                "Which of your buildings each front marches toward.\n" +
                "• Vanilla — a random building, same as stock.\n" +
                "• NearestToFront — the closest target, so attacks feel purposeful and hit your outskirts " +
                "first.\n" +
                "• FarthestFromFront — they drive deep for your core, ignoring the edges.\n" +
                "• PreferTowers — they prioritise knocking out your defensive towers first, which is the " +
                "smartest and nastiest option.\n" +
                "• AvoidTowers — they deliberately route around your towers to hit soft targets.",
                () => EnablePlacement.Value);

            // Defaults to true and is gated only by EnablePlacement.
            OneGoalPerFront = Cfg.B(SFronts, "SeparateTargetPerFront", true,
                "Separate Target Per Front",
                "ON gives every attack front its own objective, so you are pulled in several directions at " +
                "once. OFF sends every front at the same building, concentrating the assault into one " +
                "predictable kill zone that a well-placed army can hold.",
                () => EnablePlacement.Value);

            // Defaults to PlacementPattern.Arc. The lambdas below reference Vanilla, Ring, Square,
            // Grid, WaveLine, Cluster, Spiral and Arc.
            Pattern = Cfg.E(SPlacement, "SpawnPattern", PlacementPattern.Arc,
                "Spawn Pattern",
                "The shape each attack front forms as it appears on the map edge.\n" +
                "• Vanilla — a shapeless 5-metre blob (stock).\n" +
                "• Arc — a curved battle line facing your town. Looks like a real army and is the default.\n" +
                "• Circle / Ring / Sphere-like spreads — loose encirclements.\n" +
                "• Square / Grid — tidy formation blocks, very 'drilled army'.\n" +
                "• Spiral / WaveLine — flowing, organic arrangements.\n" +
                "• Cluster — several tight knots of troops with gaps between them.\n" +
                "• BorderRun — a long thin line strung out along the map edge.\n" +
                "This is pure presentation and spacing — it does not change how many enemies arrive.",
                () => EnablePlacement.Value);

            // Enabled for every pattern except Vanilla. The span is 1f to 80f metres, and the
            // default of 9 compares with the stock 5 metres quoted.
            PatternRadius = Cfg.F(SPlacement, "PatternRadius", 9f, 1f, 80f, "Pattern Size",
                "How wide the formation is, in metres. Stock scatters troops within about 5 metres. Bigger " +
                "values spread a front over more ground — harder to hit with area attacks, but slower to " +
                "converge. Very large values on a small map can push troops past the playable edge, so the " +
                "validator in section 08 will pull them back.",
                () => EnablePlacement.Value && Pattern.Value != PlacementPattern.Vanilla);

            // Enabled only for Ring. Its 0f to 80f span overlaps PatternRadius's 1f to 80f, so a
            // hollow larger than the pattern can be entered.
            PatternInnerRadius = Cfg.F(SPlacement, "PatternInnerRadius", 4f, 0f, 80f, "Pattern Hollow Size",
                "Only used by the Ring pattern. Creates an empty centre, so troops form a donut instead of a " +
                "disc. Must be smaller than Pattern Size or the ring collapses — the mod swaps them " +
                "automatically if you get it backwards.",
                () => EnablePlacement.Value && Pattern.Value == PlacementPattern.Ring);

            // With Pattern at WaveLine, this lambda gives true while PatternDepth's lambda below
            // gives false.
            PatternSizeX = Cfg.F(SPlacement, "PatternWidth", 16f, 1f, 150f, "Pattern Width",
                "Side-to-side size of the Square, Grid and WaveLine patterns, in metres. Wide, shallow " +
                "formations look like a proper battle line advancing on your walls.",
                () => EnablePlacement.Value && (Pattern.Value == PlacementPattern.Square ||
                Pattern.Value == PlacementPattern.Grid || Pattern.Value == PlacementPattern.WaveLine));

            // Applies only to Square and Grid. Its default of 16 equals PatternWidth's, which
            // makes a square block.
            PatternSizeZ = Cfg.F(SPlacement, "PatternDepth", 16f, 1f, 150f, "Pattern Depth",
                "Front-to-back size of the Square and Grid patterns, in metres. Deep formations mean the " +
                "back ranks arrive noticeably later than the front ones.",
                () => EnablePlacement.Value && (Pattern.Value == PlacementPattern.Square ||
                Pattern.Value == PlacementPattern.Grid));

            // Applies only to Grid and Spiral, from 0.5f to 25f metres.
            GridSpacing = Cfg.F(SPlacement, "GridSpacing", 3f, 0.5f, 25f, "Grid / Spiral Spacing",
                "Distance between formation slots in the Grid and Spiral patterns, in metres. Tight spacing " +
                "looks disciplined but bunches units up where a single area attack can catch them all.",
                () => EnablePlacement.Value && (Pattern.Value == PlacementPattern.Grid ||
                Pattern.Value == PlacementPattern.Spiral));

            // Applies only to Cluster, as an int from 1 to 15.
            ClusterCount = Cfg.I(SPlacement, "ClusterCount", 3, 1, 15, "Cluster Count",
                "How many separate knots of troops the Cluster pattern creates within a single front. More " +
                "clusters means a more scattered, harder-to-pin front.",
                () => EnablePlacement.Value && Pattern.Value == PlacementPattern.Cluster);

            // Applies only to Cluster, from 0.5f to 40f metres.
            ClusterSpread = Cfg.F(SPlacement, "ClusterSpread", 4f, 0.5f, 40f, "Cluster Tightness",
                "How tightly packed each individual knot of troops is, in metres. Small values make dense " +
                "blobs that your archers will love; large values loosen them up.",
                () => EnablePlacement.Value && Pattern.Value == PlacementPattern.Cluster);

            // Applies only to Spiral, with the same 0.5f to 25f span as GridSpacing.
            SpiralTightness = Cfg.F(SPlacement, "SpiralTightness", 2.4f, 0.5f, 25f, "Spiral Tightness",
                "Controls how quickly the Spiral pattern winds outward. Low values coil troops tightly " +
                "around the front's centre; high values create a long sweeping curve.",
                () => EnablePlacement.Value && Pattern.Value == PlacementPattern.Spiral);

            // Applies only to Arc, from 10f to 360f degrees, so a full circle is the upper bound.
            ArcDegrees = Cfg.F(SPlacement, "ArcWidthDegrees", 110f, 10f, 360f, "Arc Width (Degrees)",
                "How far the Arc pattern wraps around, in degrees. About 110 gives a natural crescent " +
                "facing your town. Push it to 360 and the front becomes a full encirclement of its own " +
                "spawn point.",
                () => EnablePlacement.Value && Pattern.Value == PlacementPattern.Arc);

            // Enabled for every pattern but Vanilla, like PatternRadius. Zero lies inside its 0f
            // to 20f span.
            RandomOffset = Cfg.F(SPlacement, "RandomJitter", 1.25f, 0f, 20f, "Random Jitter",
                "A small random nudge applied to every spawn on top of the chosen pattern, in metres. A " +
                "little jitter stops formations looking artificially perfect; a lot of it dissolves the " +
                "pattern back into a blob.",
                () => EnablePlacement.Value && Pattern.Value != PlacementPattern.Vanilla);

            // Counted in tiles as an int from 0 to 8. The default of 1 equals the stock search
            // quoted.
            BorderSearchRadius = Cfg.I(SPlacement, "BorderSearchRadius", 1, 0, 8, "Edge Search Radius",
                "How many tiles outward the mod may look for a usable spot when the chosen map-edge tile is " +
                "blocked. Stock looks 1 tile. Larger values almost guarantee a valid spawn on cramped or " +
                "cliff-heavy maps, at the cost of fronts drifting slightly from where they were aimed.",
                () => EnablePlacement.Value);

            // Measured in metres from 0f to 40f with a default of 5.
            MinSquadSeparation = Cfg.F(SPlacement, "MinSquadSeparation", 5f, 0f, 40f, "Minimum Space Between Squads",
                "Keeps individual squads from spawning inside one another, in metres. Stock does not check " +
                "this at all, which is why vanilla troops sometimes appear stacked and then shove each " +
                "other apart. Raise it for clean deployments; set to 0 for stock behaviour.",
                () => EnablePlacement.Value);

            // Gated by EnablePlacement only, not by Pattern, so it stays enabled with the Vanilla
            // pattern.
            FaceTownOnSpawn = Cfg.B(SPlacement, "FaceTownOnSpawn", true, "Face The Town On Arrival",
                "Turns every arriving squad to face the centre of the map, as stock does. Leave this ON — " +
                "it is what makes a spawning army look like it is invading rather than milling about at " +
                "random.",
                () => EnablePlacement.Value);

            // ---- Validation ----
            ValidateSpawns = Cfg.B(SValidation, "ValidateSpawnPoints", true,
                "Validate Spawn Points",
                "The master switch for all the checks below. Stock Reignfall performs NO validation " +
                "whatsoever — it picks a point and drops troops there regardless of what is in the way. " +
                "Leaving this ON is the single biggest quality-of-life fix in the mod.",
                () => EnablePlacement.Value);

            // Each reject switch needs EnablePlacement and ValidateSpawns both on; with either one
            // off, its lambda gives false.
            RejectCliff = Cfg.B(SValidation, "AvoidCliffs", true, "Never Spawn On Cliffs",
                "Stops troops appearing on impassable cliff tiles, where they can end up stuck, floating, " +
                "or forced into a long detour before they can reach you. Strongly recommended ON.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            RejectWater = Cfg.B(SValidation, "AvoidWater", true, "Never Spawn In Water",
                "Stops troops appearing in water tiles. Besides looking wrong, waterborne spawns often " +
                "can't path to your town and will stand around uselessly for the whole wave.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            RejectBuilding = Cfg.B(SValidation, "AvoidBuildings", true, "Never Spawn Inside Buildings",
                "Prevents invaders materialising inside a structure — including your own walls, which in " +
                "vanilla can drop an entire squad behind your defences for free. Recommended ON unless you " +
                "specifically enjoy that chaos.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            // The only reject switch that defaults to false.
            RejectNeutralZone = Cfg.B(SValidation, "AvoidNeutralZones", false, "Avoid Neutral Zones",
                "Keeps spawns out of neutral camp territory so invaders don't immediately tangle with " +
                "neutral forces before reaching you. Turn ON for cleaner waves; leave OFF if you enjoy " +
                "watching the enemy get chewed up on the way in.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            RejectPlayerTerritory = Cfg.B(SValidation, "AvoidYourTerritory", true, "Never Spawn In Your Territory",
                "Blocks spawns on tiles you already control, guaranteeing invaders always start outside your " +
                "borders and have to fight their way in. Turning this OFF allows genuinely unfair surprise " +
                "drops inside your land.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            // Measured in metres from 0f to 12f. Zero is the value that makes the next entry's
            // lambda false.
            ObstacleCheckRadius = Cfg.F(SValidation, "ObstacleCheckRadius", 1.5f, 0f, 12f, "Obstacle Clearance Check",
                "How much clear space (in metres) the mod insists on around a spawn point before using it. " +
                "Larger values give roomier, cleaner arrivals but make valid spots harder to find on " +
                "cluttered maps. Set to 0 to skip the physics check entirely and rely on tile data alone, " +
                "which is faster.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            // The lambda has three parts: EnablePlacement, ValidateSpawns, and a radius above 0f.
            // A radius of 1.5 gives true and 0 gives false. The default string is a single name
            // with no comma.
            ObstacleLayers = Cfg.S(SValidation, "ObstacleLayerNames", "Obstacle",
                "Obstacle Layer Names",
                "Comma-separated Unity layer names treated as blocking during the clearance check. " +
                "'Obstacle' is the layer Reignfall's own squad code uses for line-of-sight, so it is the " +
                "correct default. Only change this if you know the game's layer setup and want to include " +
                "or exclude something specific.",
                () => EnablePlacement.Value && ValidateSpawns.Value && ObstacleCheckRadius.Value > 0f);

            // An int from 1 to 200 with a default of 24.
            MaxPlacementAttempts = Cfg.I(SValidation, "MaxPlacementAttempts", 24, 1, 200, "Placement Attempts",
                "How many times the mod re-rolls a spawn position before giving up on a squad. Higher " +
                "values find valid spots on difficult maps but cost a little CPU per spawn. The default " +
                "handles almost every situation comfortably.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            // Defaults to true.
            FallbackToVanillaPos = Cfg.B(SValidation, "FallbackToStockPosition", true,
                "Fall Back To Stock Position",
                "If every attempt fails, place the squad using Reignfall's original unchecked method " +
                "rather than skipping it. Leave ON — a slightly awkward spawn is far better than a missing " +
                "enemy that quietly makes the wave easier than intended.",
                () => EnablePlacement.Value && ValidateSpawns.Value);

            // ---- Reinforcements ----
            ReinforceInterval = Cfg.F(SReinforce, "CheckIntervalSeconds", 1f, 0.25f, 30f,
                "Reinforcement Check Interval",
                "How often the mod looks to see whether there is room on the battlefield for more " +
                "attackers, in seconds. Stock checks every second. Longer intervals are slightly cheaper " +
                "and make reinforcement timing less predictable.",
                () => EnableReinforcements.Value);

            // An int from 1 to 25 with a default of 2.
            ReinforcePerBatch = Cfg.I(SReinforce, "SquadsPerBatch", 2, 1, 25, "Squads Per Reinforcement Batch",
                "How many waiting squads join the battle at once when space frees up. Stock instantly fills " +
                "every empty slot, which is why vanilla reinforcements feel like they teleport in. Small " +
                "batches create a steady, believable stream of fresh troops.",
                () => EnableReinforcements.Value);

            // Measured in seconds from 0f to 120f; the help text calls 0 the instant-refill
            // setting.
            ReinforceBatchGap = Cfg.F(SReinforce, "SecondsBetweenBatches", 8f, 0f, 120f,
                "Seconds Between Batches",
                "The enforced pause between reinforcement batches. This is what turns 'the enemy instantly " +
                "replaces its losses' into 'a second column is coming — I have a moment to regroup'. Set to " +
                "0 to restore the stock instant-refill behaviour.",
                () => EnableReinforcements.Value);

            // A share from 0.1f to 1f. With the stock limit of 15 quoted in ActiveSquadLimit's
            // help, 0.7 gives 0.7 × 15 = 10.5.
            ReinforceCapFraction = Cfg.F(SReinforce, "BattlefieldFillFraction", 1f, 0.1f, 1f,
                "Battlefield Fill Fraction",
                "What share of the active-squad limit reinforcements are allowed to fill. At 1.0 they top " +
                "the battlefield right back up to the cap. At 0.7 they only ever refill to 70%, leaving the " +
                "later part of a wave thinner and giving you a chance to recover after a hard fight.",
                () => EnableReinforcements.Value);

            // Defaults to true.
            ReinforceAtFronts = Cfg.B(SReinforce, "ArriveAtExistingFronts", true, "Reinforce Existing Fronts",
                "ON sends reinforcements to the same map edges the wave originally attacked from, so " +
                "pressure stays where you are already fighting. OFF uses a random edge each time (stock " +
                "behaviour), which can drop fresh enemies behind you unexpectedly.",
                () => EnableReinforcements.Value);

            // Measured in seconds from 0f to 300f, with a default of 20.
            ReinforceHoldAfterStart = Cfg.F(SReinforce, "GracePeriodAfterWaveStart", 20f, 0f, 300f,
                "Grace Period After Wave Start",
                "How long after a wave begins before any reinforcements are allowed in, in seconds. Gives " +
                "you a clean first engagement against the wave as it was deployed, instead of enemies " +
                "trickling in while the opening clash is still happening.",
                () => EnableReinforcements.Value);

            // The minimum and maximum attack delays share 0f to 120f as separate entries, with
            // defaults of 3 and 9.
            ReinforceAttackDelayMin = Cfg.F(SReinforce, "ReinforcementAttackDelayMin", 3f, 0f, 120f,
                "Reinforcement Attack Delay (Min)",
                "How long a newly arrived reinforcement waits before advancing. A short pause lets them " +
                "form up rather than trickling into your lines one at a time and dying pointlessly.",
                () => EnableReinforcements.Value);

            ReinforceAttackDelayMax = Cfg.F(SReinforce, "ReinforcementAttackDelayMax", 9f, 0f, 120f,
                "Reinforcement Attack Delay (Max)",
                "Upper end of the random pause for arriving reinforcements. A wider spread between Min and " +
                "Max makes their arrival less rhythmic and harder to time your counterattacks against.",
                () => EnableReinforcements.Value);

            // ---- Performance ----
            MaxActiveSquadsOverride = Cfg.I(SPerf, "ActiveSquadLimit", 0, 0, 120, "Active Squad Limit",
                "The maximum number of enemy squads on the battlefield at once. Reignfall ships with 15. " +
                "Leave at 0 to keep whatever the game itself uses. Raising this is the most direct way to " +
                "make battles bigger — and the most direct way to cost yourself frames, because Reignfall " +
                "is a 32-bit build and every squad spawns a full group of individual soldiers.",
                () => true);

            // Like ActiveSquadLimit above, whose default of 0 the help text reads as keeping the
            // game's own limit, this lambda returns true outright. Its value gates the three
            // entries that follow.
            StaggeredSpawning = Cfg.B(SPerf, "SpreadSpawningAcrossFrames", true, "Spread Spawning Across Frames",
                "Stock Reignfall creates every squad in a wave during a single frame, and each squad then " +
                "builds all of its individual soldiers — which is exactly the stutter you feel when a wave " +
                "lands. With this ON the mod spreads that work over several frames using MEC Pro " +
                "coroutines, so waves arrive smoothly. Strongly recommended.",
                () => true);

            // An int from 1 to 40 with a default of 2.
            SquadsPerFrame = Cfg.I(SPerf, "SquadsPerFrame", 2, 1, 40, "Squads Created Per Frame",
                "How many squads may be built in a single frame when spreading work out. Lower is smoother " +
                "but makes a big wave take slightly longer to fully appear. 1 to 3 is the sweet spot on " +
                "most machines.",
                () => StaggeredSpawning.Value);

            // Measured in milliseconds from 0f to 30f. The default of 4 is about a quarter of the
            // 1000 / 60 ≈ 16.7 ms in a 60 FPS frame.
            FrameBudgetMs = Cfg.F(SPerf, "FrameTimeBudgetMs", 4f, 0f, 30f, "Frame Time Budget (ms)",
                "An additional safety limit: if creating squads has already eaten this many milliseconds " +
                "this frame, the rest wait until next frame regardless of the per-frame count. At 60 FPS " +
                "you have about 16 ms total per frame, so 4 ms leaves plenty for the game itself. Set to 0 " +
                "to rely on the squad count alone.",
                () => StaggeredSpawning.Value);

            // Measured in seconds from 0f to 3f, with a default of 0.02.
            MinGapBetweenSquads = Cfg.F(SPerf, "MinSecondsBetweenSquads", 0.02f, 0f, 3f,
                "Minimum Gap Between Squads",
                "A small enforced delay between individual squad creations, in seconds. Tiny values smooth " +
                "out the spawn burst; larger values turn a wave's arrival into a visible procession " +
                "marching onto the map.",
                () => StaggeredSpawning.Value);

            // Its lambda returns true, and its value gates MinimapPingLimit.
            MinimapPings = Cfg.B(SPerf, "MinimapPings", true, "Minimap Warning Pings",
                "Keeps the red minimap ping that marks each arriving squad, as stock does. Turn it OFF for " +
                "a harsher game where you have to actually spot incoming attacks yourself — or if very " +
                "large waves are spamming your minimap.",
                () => true);

            // An int from 1 to 200 with a default of 12.
            MinimapPingLimit = Cfg.I(SPerf, "MaxPingsPerWave", 12, 1, 200, "Maximum Pings Per Wave",
                "Caps how many minimap pings one wave can produce. With big waves this keeps the minimap " +
                "readable and saves a little performance, while still clearly telling you which directions " +
                "are under attack.",
                () => MinimapPings.Value);

            // ---- Director ----
            Director = Cfg.E(SDirector, "DirectorStrategy", DirectorStrategy.Balanced, "Director Strategy",
                "An optional system that quietly watches how well you are doing and nudges difficulty to " +
                "match, so the game keeps being interesting whether you are steamrolling or struggling.\n" +
                "• Off — fixed difficulty, no adjustment at all.\n" +
                "• Gentle — small, slow corrections you will barely notice.\n" +
                "• Balanced — moves difficulty in both directions at a moderate pace.\n" +
                "• Aggressive — ramps up hard when you win comfortably, and barely eases off when you " +
                "don't.\n" +
                "• Adaptive — scores your performance on several factors and tracks it closely in both " +
                "directions.",
                () => true);

            // The floor's default of 0.7 means 70 %. At 1.0 it equals the lowest value the ceiling
            // accepts.
            DirMinScalar = Cfg.F(SDirector, "EasiestAllowed", 0.7f, 0.2f, 1f, "Easiest The Director May Go",
                "The floor on how much the director may soften the game, as a multiplier. At 0.7 it can " +
                "drop waves to 70% strength when you are being overwhelmed. Set to 1.0 to forbid the " +
                "director from ever making things easier — it will only ever add pressure.",
                () => Director.Value != DirectorStrategy.Off);

            // The default of 1.6 means 160 %, within a span of 1f to 4f.
            DirMaxScalar = Cfg.F(SDirector, "HardestAllowed", 1.6f, 1f, 4f, "Hardest The Director May Go",
                "The ceiling on how much the director may crank the game up. At 1.6 it can push waves to " +
                "160% strength once you are comfortably winning. Raise it if you routinely outgrow the " +
                "campaign; set to 1.0 to forbid the director from ever making things harder.",
                () => Director.Value != DirectorStrategy.Off);

            // Both step sizes share 0.01f to 0.5f.
            DirStepUp = Cfg.F(SDirector, "StepUpPerWave", 0.08f, 0.01f, 0.5f, "Step Up Per Wave",
                "How much the difficulty multiplier can climb after a single wave you handled well. Small " +
                "steps make the adjustment invisible and organic; large steps let the game react fast but " +
                "can feel like it is punishing you for playing well.",
                () => Director.Value != DirectorStrategy.Off);

            // The default of 0.06 is 0.02 below StepUp's 0.08.
            DirStepDown = Cfg.F(SDirector, "StepDownPerWave", 0.06f, 0.01f, 0.5f, "Step Down Per Wave",
                "How much the difficulty multiplier can drop after a wave that mauled you. Keeping this a " +
                "little smaller than Step Up means the game trends gradually harder over a long run rather " +
                "than settling into stalemate.",
                () => Director.Value != DirectorStrategy.Off);

            // An int from 1 to 25 with a default of 3.
            DirWindow = Cfg.I(SDirector, "WavesRemembered", 3, 1, 25, "Waves Remembered",
                "How many recent waves the director averages before judging you. Short memory reacts fast " +
                "to a single bad wave; long memory ignores one-off disasters and responds only to a genuine " +
                "trend. Three is a good balance.",
                () => Director.Value != DirectorStrategy.Off);

            // Measured in seconds with a default of 120.
            DirFastClear = Cfg.F(SDirector, "FastClearSeconds", 120f, 10f, 1800f, "Fast Clear Threshold",
                "Clear a wave in under this many seconds and the director reads it as 'too easy' and " +
                "considers raising difficulty. Lower this if you are a fast player who does not want the " +
                "game escalating on you constantly.",
                () => Director.Value != DirectorStrategy.Off);

            // Built independently of FastClearSeconds, and their spans overlap. The defaults leave
            // a 300-second band between 120 and 420.
            DirSlowClear = Cfg.F(SDirector, "SlowClearSeconds", 420f, 20f, 3600f, "Slow Clear Threshold",
                "Take longer than this to clear a wave and the director reads it as 'too hard' and " +
                "considers easing off. Must be comfortably larger than the Fast Clear threshold — the gap " +
                "between them is the zone where the director decides you are doing just fine and leaves " +
                "you alone.",
                () => Director.Value != DirectorStrategy.Off);

            // Ranges from 0f to 3f; the help text reads 0 as leaving losses out of the judgement.
            DirLossWeight = Cfg.F(SDirector, "LossSensitivity", 1f, 0f, 3f, "Loss Sensitivity",
                "How heavily losing your own squads and buildings counts toward the director's judgement " +
                "of a hard wave. At 0 it only cares how long waves take. Higher values make it very " +
                "sympathetic when you take casualties, easing off quickly after a bloody defence.",
                () => Director.Value != DirectorStrategy.Off);

            // The three lever switches default to wave size on, health off and timing on.
            DirAffectsBudget = Cfg.B(SDirector, "AdjustWaveSize", true, "Director Adjusts Wave Size",
                "Lets the director change how many enemies arrive. This is the most noticeable and most " +
                "natural-feeling lever — bigger or smaller armies. Recommended ON.",
                () => Director.Value != DirectorStrategy.Off);

            DirAffectsHealth = Cfg.B(SDirector, "AdjustEnemyHealth", false, "Director Adjusts Enemy Health",
                "Lets the director change how tough individual invaders are. Off by default because " +
                "invisible health changes can feel unfair — you see the same unit take a different number " +
                "of hits. Turn it ON only if you prefer consistent enemy counts with variable durability.",
                () => Director.Value != DirectorStrategy.Off);

            DirAffectsPacing = Cfg.B(SDirector, "AdjustWaveTiming", true, "Director Adjusts Wave Timing",
                "Lets the director shorten your build-up time when you are winning easily and lengthen it " +
                "when you are on the ropes. A gentle, fair lever that changes the pressure without touching " +
                "the fight itself.",
                () => Director.Value != DirectorStrategy.Off);

            // Defaults to true.
            DirResetOnNewGame = Cfg.B(SDirector, "ResetOnNewGame", true, "Reset Director On New Game",
                "Wipes the director's learned difficulty when you start a fresh campaign, so a previous " +
                "run's adjustments don't carry over. Turn OFF only if you deliberately want the game to " +
                "remember how good you are across runs.",
                () => Director.Value != DirectorStrategy.Off);

            // ---- Scaling ----
            HealthMultGlobal = Cfg.F(SScaling, "GlobalHealthMultiplier", 1f, 0.1f, 10f, "Global Enemy Health",
                "Multiplies the health of every invader. 1.0 is stock. This is a blunt but very effective " +
                "difficulty dial: 1.5 makes every fight take half again as long, 0.75 lets your army punch " +
                "through crowds. It does not change how many enemies arrive — only how long they last.",
                () => EnableScaling.Value);

            // Ranges from 0f to 0.5f. Nine steps of 0.02 between wave 1 and wave 10 add up to
            // 0.18, the 18 % quoted.
            HealthPerWave = Cfg.F(SScaling, "HealthGainPerWave", 0.02f, 0f, 0.5f, "Health Gain Per Wave",
                "Extra invader health added each wave, as a fraction. The default 0.02 means wave 10 " +
                "invaders have roughly 18% more health than wave 1 invaders. This keeps your upgraded army " +
                "feeling challenged instead of trivially outclassing late waves. Set to 0 for flat health " +
                "all campaign.",
                () => EnableScaling.Value);

            // Ranges from 1f to 20f with a default of 3.
            HealthMultCap = Cfg.F(SScaling, "MaximumHealthMultiplier", 3f, 1f, 20f, "Maximum Health Multiplier",
                "A hard ceiling on all the health scaling combined, so very long endless runs don't end " +
                "with invaders who simply cannot be killed. Raise it only if you have the late-game army " +
                "to match.",
                () => EnableScaling.Value);

            // The Basic, Advanced, Elite, Siege and Boss multipliers each accept 0.1f to 10f and
            // default to 1, the same span and default as GlobalHealthMultiplier.
            HealthBasic = Cfg.F(SScaling, "HealthMultiplierBasic", 1f, 0.1f, 10f, "Health — Basic Units",
                "Health multiplier applied only to Basic squads. Lower this to keep cheap troops as " +
                "satisfying chaff you can cut through; raise it to make even the rank and file a genuine " +
                "problem.",
                () => EnableScaling.Value);

            HealthAdvanced = Cfg.F(SScaling, "HealthMultiplierAdvanced", 1f, 0.1f, 10f, "Health — Advanced Units",
                "Health multiplier applied only to Advanced squads. A good place to tune the mid-game " +
                "specifically, without touching the early or late campaign.",
                () => EnableScaling.Value);

            HealthElite = Cfg.F(SScaling, "HealthMultiplierElite", 1f, 0.1f, 10f, "Health — Elite Units",
                "Health multiplier applied only to Elite squads. Raising this makes elites the clear " +
                "'oh no' unit you must focus down with everything you have.",
                () => EnableScaling.Value);

            HealthSiege = Cfg.F(SScaling, "HealthMultiplierSiege", 1f, 0.1f, 10f, "Health — Siege Units",
                "Health multiplier applied only to Siege squads. Raise it and your walls genuinely will " +
                "not survive — you will have to sally out and kill the siege units before they arrive.",
                () => EnableScaling.Value);

            // Bosses get a multiplier of their own, separate from the four tier multipliers.
            HealthBoss = Cfg.F(SScaling, "HealthMultiplierBoss", 1f, 0.1f, 10f, "Health — Bosses",
                "Health multiplier applied only to bosses. The cleanest way to make boss waves into " +
                "proper drawn-out set pieces, or to shorten them if they currently drag on.",
                () => EnableScaling.Value);

            // The default of 0.8 is the shipped value quoted, within a span of 0.1f to 2f.
            EasyModifier = Cfg.F(SScaling, "EasyDifficultyModifier", 0.8f, 0.1f, 2f,
                "Easy Difficulty Modifier",
                "Reignfall's built-in health modifier for invaders on Easy, which ships at 0.8 (invaders " +
                "have 80% health). Adjust it here to fine-tune Easy without changing anything else about " +
                "the difficulty.",
                () => EnableScaling.Value);

            // Defaults to 1.5. Its span reaches 5f, higher than Easy's 2f.
            BrutalModifier = Cfg.F(SScaling, "BrutalDifficultyModifier", 1.5f, 0.1f, 5f,
                "Brutal Difficulty Modifier",
                "Reignfall's built-in health modifier for invaders on Brutal, which ships at 1.5 (invaders " +
                "have 150% health). This stacks on top of everything else in this section, so raising it " +
                "has a very large effect.",
                () => EnableScaling.Value);

            // ---- Endless ----
            EndlessBudgetGrowth = Cfg.F(SEndless, "EndlessGrowthMultiplier", 1.15f, 0.5f, 3f,
                "Endless Growth Multiplier",
                "Multiplies how fast waves grow once you beat the campaign and continue into endless mode. " +
                "Above 1.0 makes endless escalate faster than the campaign did, which is usually what you " +
                "want since you arrive with a fully developed town.",
                () => true);

            // An int from 0 to 50 whose default of 3 matches BossEveryNWaves, and 0 lies inside
            // the span.
            EndlessBossEveryN = Cfg.I(SEndless, "EndlessBossEveryNWaves", 3, 0, 50,
                "Endless Boss Frequency",
                "How often bosses appear during endless mode, which can differ from the campaign rhythm. " +
                "Set to 2 for near-constant boss pressure, or 0 to remove bosses from endless entirely and " +
                "make it a pure horde mode.",
                () => true);

            // The default of 300 is 60 above the campaign floor set by WaveDelayMin's 240.
            EndlessDelayFloor = Cfg.F(SEndless, "EndlessMinimumCountdown", 300f, 30f, 1800f,
                "Endless Minimum Countdown",
                "The shortest the between-wave countdown may ever become in endless mode. Endless runs go on " +
                "indefinitely, so without a floor the timer would eventually collapse to nothing and leave " +
                "you no rebuilding time at all.",
                () => true);

            // An int from 0 to 80 with a default of 0.
            EndlessSquadCapBonus = Cfg.I(SEndless, "EndlessExtraSquadSlots", 0, 0, 80,
                "Endless Extra Squad Slots",
                "Additional simultaneous enemy squads permitted once endless mode begins, on top of the " +
                "normal limit. This is how you get genuinely massive late-endless battles — but watch your " +
                "frame rate, because this is a 32-bit game.",
                () => true);

            // ---- MEC ----
            MecEnabled = Cfg.B(SMec, "UseMecCoroutines", true, "Use MEC Pro Coroutines",
                "Runs all of the mod's timed work on More Effective Coroutines Pro instead of Unity's " +
                "built-in coroutines. MEC allocates far less memory and does not create garbage every frame, " +
                "which matters a great deal on a 32-bit build like Reignfall. Turning this OFF falls back " +
                "to a plain per-frame update and is only there as a troubleshooting option.",
                () => true);

            // Defaults to MecSegmentChoice.GameClockManual. This entry and the three after it have
            // lambdas that read MecEnabled.
            MecSegment = Cfg.E(SMec, "TimingSegment", MecSegmentChoice.GameClockManual, "Timing Segment",
                "Which clock the mod's coroutines run on.\n" +
                "• GameClockManual — follows Reignfall's own game clock, so mod timers pause when you " +
                "pause and speed up when you use fast-forward. This is almost always the right choice.\n" +
                "• Update — runs on real frames regardless of the game's pause state.\n" +
                "• SlowUpdate — a low-frequency tick, cheapest but least precise.\n" +
                "• RealtimeUpdate — ignores all time scaling, including pause.",
                () => MecEnabled.Value);

            // The default is 1/7 to six places, about seven ticks a second, within a span of
            // 0.008f to 1f.
            MecSlowUpdateRate = Cfg.F(SMec, "SlowUpdateRate", 0.142857f, 0.008f, 1f, "Slow Update Interval",
                "How many seconds between ticks of MEC's low-frequency segment. The default of about 0.143 " +
                "seconds (roughly 7 times a second) is MEC's own default and is plenty for background " +
                "bookkeeping.",
                () => MecEnabled.Value);

            // Defaults to false.
            MecProfilerTags = Cfg.B(SMec, "ProfilerTags", false, "Unity Profiler Tags",
                "Labels each of the mod's coroutines separately in the Unity profiler. Only useful if you " +
                "are actually profiling; it costs a small amount of performance and memory, so leave it OFF " +
                "for normal play.",
                () => MecEnabled.Value);

            // Defaults to true.
            MecKillOnReset = Cfg.B(SMec, "StopCoroutinesOnReset", true, "Stop Coroutines On Game Reset",
                "Cleanly shuts down all of the mod's running coroutines when you quit to menu or start a " +
                "new game, so nothing from the old session leaks into the new one. Leave ON.",
                () => MecEnabled.Value);

            // ---- Interface ----
            GuiKey = Cfg.Key(SGui, "ToggleKey", KeyCode.F7, "Configuration Menu Key",
                "The key that opens and closes the in-game configuration window. Pick something that does " +
                "not clash with Reignfall's own controls — F7 is free by default.",
                () => true);

            // GuiKey above is built with Cfg.Key and Unity's KeyCode, which is why UnityEngine is
            // imported, and defaults to F7. This scale runs from 0.6f to 2.5f with a default of 1.
            GuiScale = Cfg.F(SGui, "InterfaceScale", 1f, 0.6f, 2.5f, "Interface Scale",
                "Scales the configuration window and all its text. Raise it on a high-resolution display or " +
                "if you are playing on a TV; lower it to fit more settings on screen at once.",
                () => true);

            // Measured in pixels before scaling, from 520 to 3200, with a default of 980.
            GuiWidth = Cfg.I(SGui, "WindowWidth", 980, 520, 3200, "Window Width",
                "Width of the configuration window in pixels, before scaling. Wider windows give the " +
                "explanation text more room to breathe.",
                () => true);

            // Ranges from 360 to 2000 with a default of 660.
            GuiHeight = Cfg.I(SGui, "WindowHeight", 660, 360, 2000, "Window Height",
                "Height of the configuration window in pixels, before scaling. Taller windows mean less " +
                "scrolling through the longer sections.",
                () => true);

            GuiShowExplanations = Cfg.B(SGui, "ShowExplanations", true, "Show Setting Explanations",
                "Shows the plain-English description of what each setting does to your game, right " +
                "underneath it. Turn OFF for a dense, compact list once you already know what everything " +
                "does.",
                () => true);

            GuiShowStatus = Cfg.B(SGui, "ShowLiveStatus", true, "Show Live Status Panel",
                "Displays a live readout at the top of the window: current wave, enemies on the field, " +
                "reinforcements waiting, next-wave countdown and what the adaptive director is currently " +
                "doing. Very handy while tuning settings mid-game.",
                () => true);

            // Defaults to false.
            GuiPauseWhenOpen = Cfg.B(SGui, "PauseGameWhileOpen", false, "Pause The Game While Open",
                "Freezes Reignfall's clock while the configuration window is open so you can tune settings " +
                "without a wave arriving behind your back. Uses the game's own pause system, so it is " +
                "completely safe.",
                () => true);

            // Defaults to true.
            GuiAutoSave = Cfg.B(SGui, "AutoSaveOnClose", true, "Auto-Save On Close",
                "Writes your settings to the config file automatically when you close the window. Turn OFF " +
                "if you prefer to experiment freely and only keep changes by pressing Save yourself.",
                () => true);

            // ---- Diagnostics ----
            DiagOverlay = Cfg.B(SDiag, "ScreenOverlay", false, "On-Screen Diagnostics Overlay",
                "Shows a small always-on readout of wave state, squad counts and spawn statistics in a " +
                "corner of the screen. Built for tuning and bug reports rather than normal play.",
                () => true);

            // Its lambda reads DiagOverlay, and the default is OverlayCorner.TopRight.
            DiagCorner = Cfg.E(SDiag, "OverlayCorner", OverlayCorner.TopRight, "Overlay Corner",
                "Which corner of the screen the diagnostics overlay sits in. Move it if it covers " +
                "something in Reignfall's own interface that you need to see.",
                () => DiagOverlay.Value);

            // Defaults to false, and its lambda returns true.
            DiagLogSpawns = Cfg.B(SDiag, "LogEverySpawn", false, "Log Every Spawn",
                "Writes a line to the log for every single squad placed, including how many attempts the " +
                "validator needed and why any position was rejected. Extremely useful for diagnosing a map " +
                "where enemies spawn oddly; extremely noisy otherwise.",
                () => true);

            // The only diagnostics log switch that defaults to true.
            DiagLogComposition = Cfg.B(SDiag, "LogWaveComposition", true, "Log Wave Composition",
                "Writes a one-line summary of each wave as it is built — budget spent, how many of each " +
                "tier, boss status. Light enough to leave on permanently and the quickest way to understand " +
                "what your settings are actually producing.",
                () => true);

            // Filed under SDiag but gated by Director, an SDirector entry; with Director at Off,
            // its lambda gives false.
            DiagLogDirector = Cfg.B(SDiag, "LogDirectorDecisions", false, "Log Director Decisions",
                "Reports every adjustment the adaptive director makes and the performance figures behind " +
                "it. Turn this on if you want to understand exactly why the game got harder or easier.",
                () => Director.Value != DirectorStrategy.Off);

            // ---- Cross-mod link ----
            LinkEnable = Cfg.B(SLink, "LinkEnable", true, "Listen To The Other Ungodly Mods",
                "Lets Ungodly Reignfall AI and Ungodly Living Economy nudge how big each raid is (see the " +
                "two strengths below). If they are not installed, nothing changes and this mod behaves " +
                "exactly as it does on its own.",
                () => true);
            // Its lambda returns true, so unlike the three entries after it, this one does not
            // depend on LinkEnable.
            LinkPublish = Cfg.B(SLink, "LinkPublish", true, "Share Wave State",
                "Shares the wave number, whether an attack is under way, whether it is a boss wave and the " +
                "adaptive director's current setting with the other Ungodly mods, so your soldiers' morale " +
                "and your town's mood can react to the siege.",
                () => true);
            // Ranges from 0f to 1f with a default of 0.5; the help text reads 0 as ignoring the
            // source.
            LinkAiToWaves = Cfg.F(SLink, "AiToWaves", 0.5f, 0f, 1f, "Army Condition -> Raid Size",
                "How much the state of your army (as judged by Ungodly Reignfall AI's morale system) " +
                "changes raid size: a healthy, confident army draws slightly bigger raids, a battered one " +
                "slightly lighter raids. 0 = ignore.",
                () => LinkEnable.Value);
            // Has the same span and default as AiToWaves.
            LinkEconToWaves = Cfg.F(SLink, "EconomyToWaves", 0.5f, 0f, 1f, "Town Prosperity -> Raid Size",
                "How much your town's mood (from Ungodly Living Economy) changes raid size: a thriving " +
                "town attracts bigger raids, a starving or miserable one gets a lighter raid. 0 = ignore.",
                () => LinkEnable.Value);
            // The last entry Build creates. It ranges from 0f to 0.5f, and the default of 0.15
            // means at most 15 %.
            LinkMaxEffect = Cfg.F(SLink, "LinkMaxEffect", 0.15f, 0f, 0.5f, "Largest Cross-Mod Effect",
                "Hard cap on how much the other two mods together can change raid size (0.15 = at most 15 % " +
                "bigger or smaller). Keeps this mod in charge of its own job no matter what the others report.",
                () => LinkEnable.Value);
        }
    }
}
