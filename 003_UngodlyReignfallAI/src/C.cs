/*
 * Holds every setting of the mod as static BepInEx ConfigEntry fields, grouped under sixteen
 * numbered section headings, plus a few combined switches built from them. Build must run once
 * with the plugin's ConfigFile before any entry is read. It hands the file to Cfg.Begin, then
 * binds each entry with its section, stored key, default, bounds, label and explanation, in the
 * order the window lists them. Until then every entry is null: only On and NoTeleport allow for
 * that, and Nav, Perf and Bugfix reach their own entries only through On. Code that reads an
 * entry's Value each time sees the current setting, whether it was changed in the window or in the
 * file.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Every switch in the mod, read from the BepInEx configuration file and
    /// shown in the in-game window (F9 by default).
    /// </summary>
    public static class C
    {
        /// <summary>Section names.</summary>
        public const string S01 = "01 - General";
        /// <summary>
        /// The two-digit prefix keeps the headings in order, because BepInEx sorts sections by name
        /// when it saves the file: "02" sorts between "01" and "10", while an unpadded "2" would
        /// land after "16". Changing a heading's text moves every entry under it, so values saved
        /// under the old heading stop matching and the defaults come back.
        /// </summary>
        public const string S02 = "02 - Navigation";
        public const string S03 = "03 - No Teleport";
        public const string S04 = "04 - Formations";
        public const string S05 = "05 - Combat AI";
        public const string S06 = "06 - Squad Tactics";
        public const string S07 = "07 - Siege AI";
        public const string S08 = "08 - Morale";
        public const string S09 = "09 - Player Squads";
        public const string S10 = "10 - Towers";
        public const string S11 = "11 - GOAP Planner";
        public const string S12 = "12 - Performance";
        public const string S13 = "13 - Cross-Mod Link";
        public const string S14 = "14 - Coroutines (MEC Pro)";
        public const string S15 = "15 - Interface";
        /// <summary>
        /// Not every entry bound in Build uses the section whose block its field sits in: the
        /// edge-recovery pair declared at the end of the diagnostics fields is filed under S07.
        /// </summary>
        public const string S16 = "16 - Diagnostics";

        // ---------------- 01 - General ----------------
        public static ConfigEntry<bool> MasterEnable;
        /// <summary>
        /// Read through NoTeleport below, which, unlike the feature switches, does not depend on
        /// MasterEnable.
        /// </summary>
        public static ConfigEntry<bool> EnforceNoTeleport;
        public static ConfigEntry<bool> EnableNavigation;
        public static ConfigEntry<bool> EnableFormations;
        public static ConfigEntry<bool> EnableCombatAI;
        public static ConfigEntry<bool> EnableSquadTactics;
        public static ConfigEntry<bool> EnableSiegeAI;
        public static ConfigEntry<bool> EnableMorale;
        public static ConfigEntry<bool> EnableTowerAI;
        public static ConfigEntry<bool> EnableCoroutineBatching;
        public static ConfigEntry<bool> EnablePerformance;
        public static ConfigEntry<bool> FixVanillaBugs;
        /// <summary>
        /// Bound with Cfg.Enum, so the members of LogVerbosity are the only choices offered; there
        /// are no numeric bounds.
        /// </summary>
        public static ConfigEntry<LogVerbosity> LogLevel;

        // ---------------- 02 - Navigation ----------------
        public static ConfigEntry<float> RepathInterval;
        public static ConfigEntry<float> ArrivalTolerance;
        public static ConfigEntry<float> DestinationSnapRadius;
        public static ConfigEntry<float> StuckSeconds;
        public static ConfigEntry<float> StuckMinProgress;
        public static ConfigEntry<float> UnstuckStep;
        public static ConfigEntry<float> OffRoadCost;
        public static ConfigEntry<float> RouteWaypointReach;
        /// <summary>
        /// The field name and the stored key need not match: this one is saved as
        /// "UnreachablePolicy". Renaming the field only affects code. Renaming the key string in
        /// Build makes BepInEx look under a new key, so a player's saved choice would be lost.
        /// </summary>
        public static ConfigEntry<UnreachablePolicy> Unreachable;
        public static ConfigEntry<int> UnstuckAttempts;
        public static ConfigEntry<bool> PreferRoads;

        // ---------------- 03 - No Teleport ----------------
        public static ConfigEntry<float> RegroupDistance;
        public static ConfigEntry<float> RegroupRunMult;
        public static ConfigEntry<float> LeaderWaitFraction;
        public static ConfigEntry<float> LeaderSlowdown;
        public static ConfigEntry<float> WalkOutSpeedMult;
        public static ConfigEntry<float> WalkOutMaxDistance;
        public static ConfigEntry<float> CarveWaitTimeout;
        public static ConfigEntry<float> SentinelJumpMeters;
        public static ConfigEntry<bool> LeaderWaitsForStragglers;
        /// <summary>
        /// Stored under the key "TeleportSentinel", not "Sentinel".
        /// </summary>
        public static ConfigEntry<bool> Sentinel;
        public static ConfigEntry<bool> SentinelLog;
        public static ConfigEntry<ArrivalMode> ReinforcementArrival;

        // ---------------- 04 - Formations ----------------
        public static ConfigEntry<FormationStyle> Formation;
        public static ConfigEntry<bool> FormationProjection;
        public static ConfigEntry<float> FormationSpacingMult;
        public static ConfigEntry<float> ColumnMarchDistance;
        public static ConfigEntry<float> LooseRangedSpacing;
        public static ConfigEntry<int> ColumnWidth;
        public static ConfigEntry<int> LineWidth;

        // ---------------- 05 - Combat AI ----------------
        public static ConfigEntry<StrafeStyle> Strafe;
        public static ConfigEntry<float> BackstepChance;
        public static ConfigEntry<float> BackstepChanceClose;
        /// <summary>
        /// The W_ weights are saved as WeightDistance, WeightWounded, WeightThreat, WeightCrowding
        /// and WeightMatchup, each bounded to 0–3.
        /// </summary>
        public static ConfigEntry<float> W_Distance;
        public static ConfigEntry<float> W_Wounded;
        public static ConfigEntry<float> W_Threat;
        public static ConfigEntry<float> W_Crowding;
        public static ConfigEntry<float> W_Matchup;
        public static ConfigEntry<float> PlayerPriority;
        public static ConfigEntry<float> CaptainPenalty;
        public static ConfigEntry<float> TargetJitter;
        public static ConfigEntry<float> TargetMomentum;
        public static ConfigEntry<float> FlankArc;
        public static ConfigEntry<bool> PressStunnedTargets;
        public static ConfigEntry<bool> RangedGameClock;
        /// <summary>
        /// Targeting and RangedTargeting share the TargetMode enum but have separate keys, so melee
        /// and archer target choice are set independently.
        /// </summary>
        public static ConfigEntry<TargetMode> Targeting;
        public static ConfigEntry<TargetMode> RangedTargeting;
        public static ConfigEntry<CompensationMethod> Compensation;
        public static ConfigEntry<RelocationMode> Relocation;

        // ---------------- 06 - Squad Tactics ----------------
        public static ConfigEntry<float> DecisionInterval;
        public static ConfigEntry<float> ThinkBudgetMs;
        public static ConfigEntry<float> DecisionMomentum;
        public static ConfigEntry<float> EscortRadius;
        public static ConfigEntry<float> KiteTrigger;
        public static ConfigEntry<float> KiteStep;
        /// <summary>
        /// An int entry: Cfg.Int takes bounds and a unit suffix but no increment, unlike Cfg.Float.
        /// </summary>
        public static ConfigEntry<int> SquadsPerFrame;
        public static ConfigEntry<bool> Cohesion;
        public static ConfigEntry<bool> EscortSiege;
        public static ConfigEntry<bool> RangedKiting;

        // ---------------- 07 - Siege AI ----------------
        public static ConfigEntry<BreachPlanner> Breach;
        public static ConfigEntry<float> WallCost;
        public static ConfigEntry<float> GateCost;
        public static ConfigEntry<float> TowerAvoidance;
        public static ConfigEntry<float> PlanCacheSeconds;
        public static ConfigEntry<float> ConcentrateBreaches;
        public static ConfigEntry<TowerSelection> TowerPick;

        // ---------------- 08 - Morale ----------------
        public static ConfigEntry<bool> InvadersCanRout;
        public static ConfigEntry<bool> DefendersCanRout;
        public static ConfigEntry<float> BreakThreshold;
        public static ConfigEntry<float> RecoverThreshold;
        public static ConfigEntry<float> RoutSeconds;
        public static ConfigEntry<float> RoutCooldown;
        public static ConfigEntry<float> CasualtyWeight;
        public static ConfigEntry<float> OutnumberedWeight;
        public static ConfigEntry<float> LeaderLossPenalty;
        public static ConfigEntry<float> BossAura;
        public static ConfigEntry<float> RecoveryPerSecond;
        public static ConfigEntry<float> RallyDistance;

        // ---------------- 09 - Player Squads ----------------
        public static ConfigEntry<PlayerStance> Stance;
        public static ConfigEntry<float> GuardRadius;
        public static ConfigEntry<float> LeashDistance;

        // ---------------- 10 - Towers ----------------
        public static ConfigEntry<TowerTargeting> TowerMode;
        public static ConfigEntry<float> TowerSiegePriority;
        public static ConfigEntry<float> TowerWoundedPriority;
        public static ConfigEntry<float> TowerKeepThreatPriority;
        /// <summary>
        /// A 0–1 fraction, whereas the back-step chances are stored as percentages from 0 to 100.
        /// </summary>
        public static ConfigEntry<float> TowerStickiness;

        // ---------------- 11 - GOAP Planner ----------------
        public static ConfigEntry<int> PlannerNodesPerFrame;
        public static ConfigEntry<int> PlannerMaxNodes;
        public static ConfigEntry<int> PlannerQueueLimit;

        // ---------------- 12 - Performance ----------------
        public static ConfigEntry<bool> SpatialGrid;
        public static ConfigEntry<bool> PathCache;
        public static ConfigEntry<bool> BatchMovementSampling;
        public static ConfigEntry<bool> BatchProjectileSampling;
        public static ConfigEntry<float> GridCellSize;
        public static ConfigEntry<float> PathCacheCell;
        public static ConfigEntry<float> PathCacheSeconds;
        public static ConfigEntry<float> RegistrySweepSeconds;
        public static ConfigEntry<int> PathCacheMaxEntries;

        // ---------------- 13 - Cross-Mod Link ----------------
        public static ConfigEntry<bool> LinkEnable;
        public static ConfigEntry<bool> LinkPublish;
        public static ConfigEntry<float> LinkEconToMorale;
        public static ConfigEntry<float> LinkWavesToAggression;
        public static ConfigEntry<float> LinkMaxEffect;

        // ---------------- 14 - Coroutines (MEC Pro) ----------------
        public static ConfigEntry<MecSegmentChoice> MecSegment;
        /// <summary>
        /// Saved under the key "SlowUpdateRate"; its default is 1/7 s, about 0.143 s, which gives
        /// seven slow ticks per second.
        /// </summary>
        public static ConfigEntry<float> MecSlowUpdateRate;
        public static ConfigEntry<bool> MecProfilerTags;

        // ---------------- 15 - Interface ----------------
        public static ConfigEntry<KeyCode> ToggleKey;
        public static ConfigEntry<bool> PauseWhileOpen;
        public static ConfigEntry<bool> ShowExplanations;
        public static ConfigEntry<float> UiScale;
        public static ConfigEntry<int> WindowWidth;
        public static ConfigEntry<int> WindowHeight;

        // ---------------- 16 - Diagnostics ----------------
        public static ConfigEntry<bool> DiagOverlay;
        public static ConfigEntry<bool> SelfAuditOnStart;
        public static ConfigEntry<bool> LogNavFailures;
        public static ConfigEntry<bool> LogDecisions;
        public static ConfigEntry<bool> LogWalkOuts;
        public static ConfigEntry<OverlayCorner> OverlayPos;
        /// <summary>
        /// Although declared with the diagnostics fields, this pair is bound under S07, so the
        /// configuration file stores it with the Siege AI settings.
        /// </summary>
        public static ConfigEntry<bool> EdgeRecovery;
        public static ConfigEntry<int> EdgeRecoveryRadius;

        /// <summary>
        /// Returns false while MasterEnable is still null, so the mod counts as off until Build has
        /// bound the master switch.
        /// </summary>
        public static bool On { get { return MasterEnable != null && MasterEnable.Value; } }
        /// <summary>
        /// The null case goes the other way from On: before Build runs, NoTeleport reports true, so
        /// teleport blocking counts as on from the start and never depends on MasterEnable.
        /// </summary>
        public static bool NoTeleport { get { return EnforceNoTeleport == null || EnforceNoTeleport.Value; } }
        /// <summary>
        /// The &amp;&amp; short-circuits, so when On is false (master off, or Build not yet run)
        /// EnableNavigation.Value is never read and Nav is false whatever that entry holds.
        /// </summary>
        public static bool Nav { get { return On && EnableNavigation.Value; } }
        /// <summary>
        /// Same pattern as Nav: the performance systems count as on only when both the master
        /// switch and EnablePerformance are on.
        /// </summary>
        public static bool Perf { get { return On && EnablePerformance.Value; } }
        /// <summary>
        /// Same pattern again for the vanilla bug fixes: the master switch off means Bugfix is
        /// false even if FixVanillaBugs is on.
        /// </summary>
        public static bool Bugfix { get { return On && FixVanillaBugs.Value; } }

        /// <summary>Reads the BepInEx configuration file and declares which settings the
        /// in-game window shows, in which order, with which plain words.</summary>
        public static void Build(ConfigFile cfg)
        {
            // Cfg.Begin receives the file before any entry is declared. None of the Cfg calls
            // below pass a file of their own, so Cfg must already hold it when they run. Because
            // the summary ties the window's order to these calls, a new setting belongs at the
            // spot where it should appear.
            Cfg.Begin(cfg);

            // ---------------- 01 - General ----------------
            MasterEnable = Cfg.Bool(S01, "MasterEnable", true, "Master switch",
                "Turns the whole mod on or off. OFF = Reignfall's own AI, pathfinding and coroutines run exactly as shipped. The one exception is 'Enforce No Teleport' below, which stays in force on its own switch.");
            // Declared right after the master switch but read through NoTeleport rather than On,
            // so turning MasterEnable off leaves this setting in force, as its explanation
            // promises.
            EnforceNoTeleport = Cfg.Bool(S01, "EnforceNoTeleport", true, "Enforce no teleport",
                "The game normally snaps soldiers back to their squad when they drift too far, warps anyone whose path fails, and pops units out of freshly placed buildings. ON = none of that ever happens: every unit walks (or runs) everywhere. OFF = the game's own warps come back. Independent of the master switch.");
            // The Nav property ANDs this with the master switch. With MasterEnable off, Nav is
            // false even if this entry is true.
            EnableNavigation = Cfg.Bool(S01, "EnableNavigation", true, "Smarter pathfinding",
                "Replaces the game's move routine with one that waits for paths properly, walks to the closest reachable point instead of giving up, detects stuck units and walks them free, and plans tile routes around blocked areas. OFF = the game's move routine (still teleport-free if 'Enforce no teleport' is ON).");
            // There is no combined property here that folds in MasterEnable for this switch or for
            // combat, squad, siege, morale, tower or batching. Reading EnableFormations.Value
            // alone does not see the master switch.
            EnableFormations = Cfg.Bool(S01, "EnableFormations", true, "Smarter formations",
                "Formation slots are kept on walkable ground (never inside walls, cliffs or buildings) and the shape adapts to what the squad is doing. OFF = the game's fixed box formation.");
            EnableCombatAI = Cfg.Bool(S01, "EnableCombatAI", true, "Smarter soldiers",
                "Individual fighters pick better targets, spread around enemies instead of all orbiting clockwise, flank, press stunned foes and pick smarter archery targets. OFF = the game's own duel logic.");
            EnableSquadTactics = Cfg.Bool(S01, "EnableSquadTactics", true, "Squad tactics",
                "Squads think as a unit: they keep together, escort their siege engines, archers step back from melee and your idle squads defend nearby buildings. OFF = squads behave exactly like the base game.");
            EnableSiegeAI = Cfg.Bool(S01, "EnableSiegeAI", true, "Siege planner",
                "Invaders plan their assault with a GOAP planner: they pick breach points, prefer gates, route around tower fire and attack the nearest threatening tower. OFF = the game's own invader logic.");
            EnableMorale = Cfg.Bool(S01, "EnableMorale", true, "Morale",
                "Squads have morale. Heavy losses, being outnumbered or losing a leader can make a squad break and fall back (walking, never vanishing), then rally and return. OFF = everyone fights to the last man.");
            EnableTowerAI = Cfg.Bool(S01, "EnableTowerAI", true, "Smarter towers",
                "Your towers stop shooting at random targets and prioritise siege engines, wall-breakers, wounded enemies and whoever is closest to your keep. OFF = the game's random tower targeting.");
            EnableCoroutineBatching = Cfg.Bool(S01, "EnableCoroutineBatching", true, "Coroutine batching (MEC Pro)",
                "The game starts a brand-new coroutine for every soldier on every physics step and for every arrow on every frame. ON = one MEC Pro routine does all of that work in a single pass. Identical results, far less garbage and stutter in big battles.");
            // Consumed through Perf. The individual performance switches in section 12 are
            // separate entries that this one does not change.
            EnablePerformance = Cfg.Bool(S01, "EnablePerformance", true, "Performance systems",
                "Spatial grid for enemy searches and a short-lived path-length cache. Same answers as the game, much cheaper in large battles. OFF = the game's full scans every time.");
            // Consumed through Bugfix, so with the master switch off the shipped defects stay as
            // they are.
            FixVanillaBugs = Cfg.Bool(S01, "FixVanillaBugs", true, "Fix game bugs",
                "Fixes verified defects in the shipped AI: soldiers could never strafe left, siege units only considered buildings OUTSIDE their range, and invaders picked the FARTHEST nearby tower. OFF = keep the originals.");
            // The default is Normal; Cfg.Enum takes no bounds, only the enum type.
            LogLevel = Cfg.Enum<LogVerbosity>(S01, "LogLevel", LogVerbosity.Normal, "Log detail",
                "How much this mod writes to BepInEx/LogOutput.log. Off = nothing, Errors = problems only, Normal = start-up report and notable events, Verbose = everything (for troubleshooting).");

            // ---------------- 02 - Navigation ----------------
            RepathInterval = Cfg.Float(S02, "RepathInterval", 0.5f, 0.1f, 3f, "Re-path interval",
                "How often a moving unit refreshes its route. The game uses 0.5 s. Lower = units react faster to moving targets but cost more CPU; higher = cheaper, slightly lazier movement.", 0.05f, " s");
            // Cfg.Float takes the default, lower bound, upper bound, label, explanation, increment
            // and unit suffix. Here that is 0.35 m within 0.05–3 m in 0.05 m steps.
            ArrivalTolerance = Cfg.Float(S02, "ArrivalTolerance", 0.35f, 0.05f, 3f, "Arrival tolerance",
                "How close counts as 'arrived'. Lower = units line up more exactly; higher = less shuffling in crowds.", 0.05f, " m");
            // Default 8 m within 1–100 m. An order aimed inside a building is moved at most 8 m;
            // if no walkable spot lies that close, the unreachable policy below decides what
            // happens.
            DestinationSnapRadius = Cfg.Float(S02, "DestinationSnapRadius", 8f, 1f, 100f, "Destination snap radius",
                "If an order points at unwalkable ground (inside a building, off a cliff), the destination is moved to the nearest walkable spot within this distance. Larger = orders almost never fail; smaller = stricter.", 0.5f, " m");
            // Saved as "UnreachablePolicy". Each of its three choices keeps the unit walking or
            // standing; none of them moves the unit instantly.
            Unreachable = Cfg.Enum<UnreachablePolicy>(S02, "UnreachablePolicy", UnreachablePolicy.TileRoute, "When a spot is unreachable",
                "What a unit does when no complete path exists. TileRoute = plan a route over the map's tile grid and walk it leg by leg; ClosestReachablePoint = walk as close as possible, then stop; HoldPosition = stay put. None of these ever teleport.");
            // Together with the next entry this sets a speed floor. With the defaults a unit must
            // close 0.6 m within 2.5 s, an average of 0.24 m/s, or it is treated as stuck.
            StuckSeconds = Cfg.Float(S02, "StuckSeconds", 2.5f, 0.5f, 15f, "Stuck detection time",
                "A unit that is trying to move but makes too little progress for this long is treated as stuck and walked free. Lower = faster rescues, but crowded units may be 'rescued' needlessly.", 0.1f, " s");
            // Bounded to 0.05–5 m in 0.05 m steps. Raising it toward 5 m, or lowering the stuck
            // time, makes slow crowds look stuck sooner.
            StuckMinProgress = Cfg.Float(S02, "StuckMinProgress", 0.6f, 0.05f, 5f, "Minimum progress",
                "How far a unit must get closer to its goal within the stuck time to count as moving.", 0.05f, " m");
            // Zero is inside the bounds and means no side-steps at all. Cfg.Int gets string.Empty
            // as its unit because the value is a plain count.
            UnstuckAttempts = Cfg.Int(S02, "UnstuckAttempts", 4, 0, 12, "Unstuck attempts",
                "How many side-steps / back-steps a stuck unit tries before switching to a planned tile route. 0 = go straight to the route planner.", string.Empty);
            // With the defaults a stuck unit tries four steps of 2.5 m each before the tile-route
            // planner takes over.
            UnstuckStep = Cfg.Float(S02, "UnstuckStep", 2.5f, 0.5f, 10f, "Unstuck step length",
                "How far each rescue side-step or back-step goes. Bigger steps clear bigger jams.", 0.1f, " m");
            // Off by default, unlike the other navigation switches; the off-road cost below only
            // matters while this is on.
            PreferRoads = Cfg.Bool(S02, "PreferRoads", false, "Soldiers prefer roads",
                "The game only makes villagers and road-speed units favour roads. ON = your soldiers also route along roads when it is not much longer, which looks orderly and uses the road speed bonus where they have it.");
            // A multiplier with a floor of 1, where off-road and road cost the same. At 3x, 10 m
            // off-road weighs as much as 30 m of road, so a road route up to about that length can
            // win.
            OffRoadCost = Cfg.Float(S02, "OffRoadCost", 3f, 1f, 10f, "Off-road cost",
                "With 'Soldiers prefer roads' ON: how much more walking off-road 'costs' than on a road. Higher = bigger detours to stay on roads. (Villagers use the game's own value of 10.)", 0.1f, "x");
            // Default 2 m, looser than the 0.35 m arrival tolerance, so units pass intermediate
            // legs of a route without lining up on each one.
            RouteWaypointReach = Cfg.Float(S02, "RouteWaypointReach", 2f, 0.5f, 8f, "Route waypoint reach",
                "When following a planned tile route, how close a unit must get to each leg before moving on.", 0.1f, " m");

            // ---------------- 03 - No Teleport ----------------
            RegroupDistance = Cfg.Float(S03, "RegroupDistance", 35f, 8f, 150f, "Regroup distance",
                "A soldier farther than this from his place in the squad RUNS back to it (the game would warp him once he was 100 m away or could not path). Lower = tighter squads.", 1f, " m");
            // A multiplier on the straggler's own run speed, bounded 0.5–2. At 1.0 he runs at his
            // normal pace; at 0.5 he closes the gap at half that.
            RegroupRunMult = Cfg.Float(S03, "RegroupRunMult", 1.0f, 0.5f, 2f, "Regroup run speed",
                "Multiplier on a straggler's own run speed while regrouping. 1.0 = his normal run.", 0.05f, "x");
            // Gates the next two entries. With this off, the straggler share and the leader
            // slow-down have no effect.
            LeaderWaitsForStragglers = Cfg.Bool(S03, "LeaderWaitsForStragglers", true, "Leader waits for stragglers",
                "When many soldiers are regrouping, the squad leader slows down so the squad arrives together instead of trickling in one by one.");
            // A share of the squad, not a head count. For a squad of 20 at 0.35, about 7 soldiers
            // must be regrouping before the leader slows.
            LeaderWaitFraction = Cfg.Float(S03, "LeaderWaitFraction", 0.35f, 0.05f, 1f, "Straggler share to wait for",
                "What share of the squad must be regrouping before the leader slows down. 0.35 = a third of the squad.", 0.05f, string.Empty);
            // The floor of 0.1 means a waiting leader always keeps some speed. At the default 0.55
            // he moves at 55 % of his speed until the stragglers catch up.
            LeaderSlowdown = Cfg.Float(S03, "LeaderSlowdown", 0.55f, 0.1f, 1f, "Leader slow-down",
                "Leader speed multiplier while waiting for stragglers. Lower = waits more patiently.", 0.05f, "x");
            // Bounded 0.25–3 times the unit's normal walking speed, so a walk-out is never an
            // instant move.
            WalkOutSpeedMult = Cfg.Float(S03, "WalkOutSpeedMult", 1.0f, 0.25f, 3f, "Walk-out speed",
                "Units standing where you place a building (or where a gate closes) calmly walk out of the footprint instead of being popped out. Multiplier on their normal walking speed.", 0.05f, "x");
            // The search for open ground stops at this distance, 3–100 m, with 25 m by default.
            WalkOutMaxDistance = Cfg.Float(S03, "WalkOutMaxDistance", 25f, 3f, 100f, "Walk-out search distance",
                "How far to look for open ground when walking a unit out of a new building's footprint.", 1f, " m");
            // This is an upper limit on the wait. With the default, units inside a new footprint
            // hold for at most 1.5 s, less if the walk-mesh hole is cut sooner.
            CarveWaitTimeout = Cfg.Float(S03, "CarveWaitTimeout", 1.5f, 0.1f, 5f, "Footprint settle time",
                "After placing a building, units inside it hold still until the building has cut its hole in the walk mesh (or this time passes), then walk out. This is what stops the engine from snapping them.", 0.1f, " s");
            // The default MarchFromKeep differs from the game's own behaviour (AtSquad), so
            // reinforcements walk in from the keep unless the player switches this.
            ReinforcementArrival = Cfg.Enum<ArrivalMode>(S03, "ReinforcementArrival", ArrivalMode.MarchFromKeep, "Reinforcements arrive",
                "MarchFromKeep = replacement soldiers for your squads appear at your keep's door and march to their squad. AtSquad = they appear right inside the squad (the game's default).");
            // Saved under the key "TeleportSentinel" although the field is named Sentinel.
            Sentinel = Cfg.Bool(S03, "TeleportSentinel", true, "Teleport sentinel",
                "Watches every unit every frame and counts any sudden position jump, whatever caused it. This is how you can check for yourself that nothing teleports. The count is shown in the window's Status page.");
            // The threshold applies to movement beyond what the unit's speed allows in the frame.
            // A unit allowed 0.2 m that moves 3.5 m exceeds that by 3.3 m, which is over the 3 m
            // default and counts as a jump.
            SentinelJumpMeters = Cfg.Float(S03, "SentinelJumpMeters", 3f, 0.5f, 20f, "Sentinel jump threshold",
                "A move bigger than this in a single frame (beyond what the unit's own speed allows) is counted as a jump.", 0.1f, " m");
            // Only matters while the sentinel above is on; the jump count is kept either way for
            // the Status page.
            SentinelLog = Cfg.Bool(S03, "SentinelLog", true, "Log detected jumps",
                "Write every detected jump (who, where, how far) to the BepInEx log.");

            // ---------------- 04 - Formations ----------------
            Formation = Cfg.Enum<FormationStyle>(S04, "FormationStyle", FormationStyle.Adaptive, "Formation style",
                "Adaptive = march in a column over long distances, spread archers out, keep boxes when fighting. Or force one shape for everyone: Box (the game's), Line, Column, Wedge, Loose. Vanilla = untouched game formation.");
            // Projection is what keeps the no-teleport rule workable in formations, because a slot
            // on walkable ground can always be reached on foot.
            FormationProjection = Cfg.Bool(S04, "FormationProjection", true, "Keep slots on walkable ground",
                "Pulls every formation slot back onto reachable ground. This removes the main reason the game used to warp soldiers: their slot was inside a wall, a cliff or a building.");
            // Bounded 0.6–2.5, where 1.0 keeps the game's own gap between soldiers.
            FormationSpacingMult = Cfg.Float(S04, "FormationSpacingMult", 1.0f, 0.6f, 2.5f, "Formation spacing",
                "Multiplier on the gap between soldiers. Lower = tight blocks; higher = spread out (safer from splash).", 0.05f, "x");
            // Only the Adaptive style uses this distance; a squad that is fighting keeps its box
            // whatever the distance.
            ColumnMarchDistance = Cfg.Float(S04, "ColumnMarchDistance", 35f, 10f, 200f, "Column march distance",
                "Adaptive style: a squad with more than this far left to walk, and not fighting, marches in a column.", 1f, " m");
            // With the default width of 2, a 20-soldier squad in column is 10 ranks deep; width 5
            // makes it 4 ranks.
            ColumnWidth = Cfg.Int(S04, "ColumnWidth", 2, 1, 5, "Column width",
                "How many soldiers side by side in a marching column.", string.Empty);
            // At 8 per rank, a 20-soldier squad in Line forms ranks of 8, 8 and 4.
            LineWidth = Cfg.Int(S04, "LineWidth", 8, 3, 12, "Line width",
                "How many soldiers per rank in the Line style.", string.Empty);
            // Used only by the Adaptive style, for ranged squads; 1.0 means no extra spacing.
            LooseRangedSpacing = Cfg.Float(S04, "LooseRangedSpacing", 1.35f, 1f, 3f, "Archer spacing",
                "Adaptive style: extra spacing for ranged squads so they are harder to hit with area attacks.", 0.05f, "x");

            // ---------------- 05 - Combat AI ----------------
            Strafe = Cfg.Enum<StrafeStyle>(S05, "StrafeStyle", StrafeStyle.Flanking, "Duel footwork",
                "Vanilla = the game's code (a bug means soldiers only ever circle to their RIGHT). Balanced = left and right equally. Flanking = step toward the side of the enemy with fewer of your comrades, so fighters spread around a target instead of queueing.");
            // Stored as a percentage from 0 to 100 in steps of 1, so 20 means one choice in five,
            // not 20 times.
            BackstepChance = Cfg.Float(S05, "BackstepChance", 20f, 0f, 100f, "Back-step chance",
                "Chance a fighter steps back when choosing footwork. The game uses 20 %.", 1f, " %");
            // Also a percentage. The default 50 keeps the game's coin-flip back-step once a
            // fighter is within striking range.
            BackstepChanceClose = Cfg.Float(S05, "BackstepChanceClose", 50f, 0f, 100f, "Back-step chance up close",
                "Back-step chance when already within striking range. The game uses 50 %.", 1f, " %");
            PressStunnedTargets = Cfg.Bool(S05, "PressStunnedTargets", true, "Press stunned enemies",
                "Fighters step IN on an enemy that is stunned or knocked down instead of dancing around him.");
            // Saved as "TargetSelection". The five weights, player priority, captain penalty,
            // jitter and momentum below describe the Utility scoring.
            Targeting = Cfg.Enum<TargetMode>(S05, "TargetSelection", TargetMode.Utility, "Melee target choice",
                "Utility = score every enemy on distance, wounds, who is attacking me, how crowded he already is and weapon match-ups, then pick the best (Utility Intelligence scoring). Vanilla = the game's formula.");
            // Stored as "WeightDistance". Like the other weights it runs from 0 to 3 in 0.05
            // steps.
            W_Distance = Cfg.Float(S05, "WeightDistance", 1.0f, 0f, 3f, "Weight: closeness",
                "How much fighters prefer the nearest enemy. Higher = less running around.", 0.05f, string.Empty);
            // Stored as "WeightWounded".
            W_Wounded = Cfg.Float(S05, "WeightWounded", 0.8f, 0f, 3f, "Weight: finish the wounded",
                "How much fighters prefer badly hurt enemies. Higher = more kills finished, fewer enemies left alive.", 0.05f, string.Empty);
            // Stored as "WeightThreat"; it favours whoever is attacking the fighter doing the
            // choosing.
            W_Threat = Cfg.Float(S05, "WeightThreat", 0.9f, 0f, 3f, "Weight: fight back",
                "How much fighters prefer whoever is attacking THEM. Higher = fewer free hits taken from behind.", 0.05f, string.Empty);
            // Stored as "WeightCrowding".
            W_Crowding = Cfg.Float(S05, "WeightCrowding", 0.8f, 0f, 3f, "Weight: avoid crowding",
                "How much fighters avoid enemies that already have several attackers. Higher = better spread.", 0.05f, string.Empty);
            // Stored as "WeightMatchup".
            W_Matchup = Cfg.Float(S05, "WeightMatchup", 0.7f, 0f, 3f, "Weight: weapon match-ups",
                "How much fighters prefer enemies their weapon has a bonus against (e.g. anti-large, anti-mounted).", 0.05f, string.Empty);
            // Zero is allowed and, per its explanation, removes the Lord from enemies' preferences
            // altogether.
            PlayerPriority = Cfg.Float(S05, "PlayerPriority", 0.6f, 0f, 3f, "Enemy focus on your Lord",
                "How much enemy fighters want to attack the character you control in action mode. 0 = ignore him.", 0.05f, string.Empty);
            // Capped at 1 rather than the 3 allowed for the weights above.
            CaptainPenalty = Cfg.Float(S05, "CaptainPenalty", 0.3f, 0f, 1f, "Captain avoidance",
                "How much fighters avoid squad captains (captains cannot be killed while their squad lives).", 0.05f, string.Empty);
            // Bounded 0–0.5 in 0.01 steps; at 0 the same situation always yields the same choice.
            TargetJitter = Cfg.Float(S05, "TargetJitter", 0.10f, 0f, 0.5f, "Target randomness",
                "Random spice in target choice so battles do not look scripted. 0 = perfectly predictable.", 0.01f, string.Empty);
            // A multiplier whose floor of 1 means no bonus. At 1.25 the current target is favoured
            // by a quarter over its plain score.
            TargetMomentum = Cfg.Float(S05, "TargetMomentum", 1.25f, 1f, 3f, "Target loyalty",
                "Bonus for keeping the current target. Higher = fewer target switches mid-duel.", 0.05f, "x");
            Compensation = Cfg.Enum<CompensationMethod>(S05, "Compensation", CompensationMethod.CompensationFactor, "Scoring method",
                "How several scoring factors combine. CompensationFactor = the Utility Intelligence default (fair when many factors), GeometricMean = balanced average, None = plain multiplication (harshest).");
            // FlankArc below applies to the Flank mode.
            Relocation = Cfg.Enum<RelocationMode>(S05, "Relocation", RelocationMode.Flank, "Combat repositioning",
                "When a fighter decides to reposition: Flank = move around to his target's side or back; Vanilla = a random spot nearby.");
            // Measured around the target in degrees: 90 reaches his side, 180 directly behind him,
            // and the 70 default stops short of the side.
            FlankArc = Cfg.Float(S05, "FlankArc", 70f, 10f, 180f, "Flanking angle",
                "How far around the target a flanking move goes. 180 = all the way behind.", 1f, " deg");
            // Shares the TargetMode enum with melee targeting but uses its own key,
            // "RangedTargetSelection".
            RangedTargeting = Cfg.Enum<TargetMode>(S05, "RangedTargetSelection", TargetMode.Utility, "Archer target choice",
                "Utility = archers prefer the squad you ordered, then wounded, dangerous and siege targets; Vanilla = random.");
            // Saved as "RangedOnGameClock".
            RangedGameClock = Cfg.Bool(S05, "RangedOnGameClock", true, "Volleys follow game time",
                "The game staggers each archer's shot with a Unity timer that keeps running while the game is paused. ON = the stagger runs on the game clock (MEC Pro), so pausing really pauses and fast-forward speeds it up.");

            // ---------------- 06 - Squad Tactics ----------------
            DecisionInterval = Cfg.Float(S06, "DecisionInterval", 1f, 0.25f, 5f, "Squad thinking interval",
                "How often every squad re-evaluates its situation. Lower = snappier tactics, more CPU.", 0.05f, " s");
            // At 60 frames per second, 6 squads per frame allows up to 360 squad decisions a
            // second. That is ample for the 1 s interval, though the millisecond budget below can
            // end a frame's thinking earlier.
            SquadsPerFrame = Cfg.Int(S06, "SquadsPerFrame", 6, 1, 64, "Squads per frame",
                "How many squads may think in one frame. Spreading the work keeps frame times flat.", string.Empty);
            // A 60 fps frame lasts about 16.7 ms, so the 1.5 ms default gives squad thinking
            // roughly 9 % of each frame.
            ThinkBudgetMs = Cfg.Float(S06, "ThinkBudgetMs", 1.5f, 0.2f, 10f, "Thinking budget per frame",
                "Hard cap on how long squad thinking may take in one frame; the rest waits for the next frame.", 0.1f, " ms");
            // A multiplier with a floor of 1 (no bonus); at 1.3 a new plan must beat the current
            // one by 30 %.
            DecisionMomentum = Cfg.Float(S06, "DecisionMomentum", 1.3f, 1f, 3f, "Plan loyalty",
                "Bonus for sticking with the current squad plan. Higher = fewer sudden changes of mind.", 0.05f, "x");
            Cohesion = Cfg.Bool(S06, "Cohesion", true, "Squad cohesion",
                "Squads regroup before pressing on when they have become strung out.");
            // The escort radius below only matters while this is on.
            EscortSiege = Cfg.Bool(S06, "EscortSiege", true, "Escort siege engines",
                "Invader squads near their own siege engine stay close to protect it instead of wandering off.");
            EscortRadius = Cfg.Float(S06, "EscortRadius", 18f, 5f, 60f, "Escort radius",
                "How close a squad stays to the siege engine it escorts.", 1f, " m");
            // Gates KiteTrigger and KiteStep below.
            RangedKiting = Cfg.Bool(S06, "RangedKiting", true, "Archers step back",
                "Idle ranged squads (and invader ranged squads) step back from approaching melee so they keep shooting. Never overrides an order you gave.");
            // With defaults of 6 m for both trigger and step, an archer group that gives ground
            // ends roughly twice the trigger distance from melee that reached 6 m.
            KiteTrigger = Cfg.Float(S06, "KiteTrigger", 6f, 2f, 15f, "Step-back trigger distance",
                "How close enemy melee must get before archers step back.", 0.5f, " m");
            KiteStep = Cfg.Float(S06, "KiteStep", 6f, 2f, 20f, "Step-back distance",
                "How far archers step back each time they give ground. Longer steps buy more shooting time but can walk them away from the fight.", 0.5f, " m");

            // ---------------- 07 - Siege AI ----------------
            Breach = Cfg.Enum<BreachPlanner>(S07, "BreachPlanner", BreachPlanner.Goap, "Breach planner",
                "Goap = invaders plan which wall/gate/tower to hit with a goal planner and a tile route that weighs walls, gates and tower fire. Vanilla = the game's own route choice.");
            // With the defaults, one wall tile (10) costs as much as two gates (5 each), so a
            // route through two gates ties with one through a wall.
            WallCost = Cfg.Float(S07, "WallCost", 10f, 1f, 100f, "Wall cost",
                "How much invaders dislike going through a wall tile. The game uses 10. Higher = more walking around walls.", 0.5f, string.Empty);
            // Lowering this below the wall cost widens the gap: at 2, five gate tiles weigh the
            // same as one wall tile.
            GateCost = Cfg.Float(S07, "GateCost", 5f, 1f, 100f, "Gate cost",
                "How much invaders dislike going through a gate. The game uses 5. Lower = gates get hit more.", 0.5f, string.Empty);
            // Added per tile in tower range. Five such tiles at 0.6 add 3, still less than a
            // single gate tile at the default cost of 5.
            TowerAvoidance = Cfg.Float(S07, "TowerAvoidance", 0.6f, 0f, 5f, "Tower-fire avoidance",
                "Extra cost per tile inside one of your towers' range. Higher = invaders detour around your towers.", 0.05f, string.Empty);
            // Saved as "TowerSelection". Nearest is also one of the three defects named by the
            // bug-fix switch.
            TowerPick = Cfg.Enum<TowerSelection>(S07, "TowerSelection", TowerSelection.Nearest, "Which tower to hit",
                "Nearest = invaders go for the closest tower that threatens them. Vanilla = the game's code, which picks the FARTHEST one within 15 tiles.");
            // Zero is inside the bounds. Placing or losing a building triggers a re-plan
            // regardless of this time.
            PlanCacheSeconds = Cfg.Float(S07, "PlanCacheSeconds", 3f, 0f, 30f, "Plan reuse time",
                "How long a breach plan is reused before being re-planned (placing or losing a building re-plans at once).", 0.5f, " s");
            // A 0–1 strength, where 0 leaves each squad's breach choice unaffected by the others.
            ConcentrateBreaches = Cfg.Float(S07, "ConcentrateBreaches", 0.6f, 0f, 1f, "Concentrate on one breach",
                "How strongly invader squads pile onto a breach another squad is already making. Higher = one big hole instead of many scratches.", 0.05f, string.Empty);

            // ---------------- 08 - Morale ----------------
            InvadersCanRout = Cfg.Bool(S08, "InvadersCanRout", true, "Invaders can break",
                "Invader squads whose morale collapses fall back to regroup, then return. They never vanish.");
            // Off by default, so only invaders can break unless the player opts in.
            DefendersCanRout = Cfg.Bool(S08, "DefendersCanRout", false, "Your squads can break",
                "Your own squads can also break and fall back toward the keep. Off by default: your orders always win.");
            // With the defaults a squad breaks at 0.25 and, in the rally point below, must climb
            // back to 0.55, a gap of 0.30.
            BreakThreshold = Cfg.Float(S08, "BreakThreshold", 0.25f, 0.05f, 0.8f, "Breaking point",
                "Morale level (0-1) at which a squad breaks. Higher = squads break sooner.", 0.01f, string.Empty);
            // The bounds of the two thresholds are set separately: 0.1–1 here against 0.05–0.8 for
            // breaking.
            RecoverThreshold = Cfg.Float(S08, "RecoverThreshold", 0.55f, 0.1f, 1f, "Rally point",
                "Morale a broken squad must climb back to before it returns to the fight.", 0.01f, string.Empty);
            // A minimum time. A broken squad falls back for at least 12 s by default, even if
            // morale recovers sooner.
            RoutSeconds = Cfg.Float(S08, "RoutSeconds", 12f, 3f, 60f, "Fall-back duration",
                "Minimum time a broken squad spends falling back and regrouping.", 0.5f, " s");
            // Zero is allowed, which leaves no guard time between a rally and the next break.
            RoutCooldown = Cfg.Float(S08, "RoutCooldown", 30f, 0f, 180f, "Re-break cooldown",
                "After rallying, how long before the same squad can break again.", 1f, " s");
            // Zero is allowed; the explanation says losses then never affect morale.
            CasualtyWeight = Cfg.Float(S08, "CasualtyWeight", 1f, 0f, 3f, "Weight: casualties",
                "How much losing soldiers hurts morale. Higher = squads that take heavy losses lose heart faster; 0 = losses never matter.", 0.05f, string.Empty);
            // Same 0–3 range as the casualty weight.
            OutnumberedWeight = Cfg.Float(S08, "OutnumberedWeight", 1f, 0f, 3f, "Weight: outnumbered",
                "How much being locally outnumbered hurts morale.", 0.05f, string.Empty);
            // On the 0–1 morale scale, the default 0.25 takes a squad at 0.5 down to 0.25, the
            // default breaking point.
            LeaderLossPenalty = Cfg.Float(S08, "LeaderLossPenalty", 0.25f, 0f, 1f, "Leader loss shock",
                "Instant morale hit when a squad's leader falls.", 0.01f, string.Empty);
            // A 0–1 bonus on the same morale scale as the thresholds above.
            BossAura = Cfg.Float(S08, "BossAura", 0.3f, 0f, 1f, "Boss presence",
                "Morale bonus for squads fighting near their side's boss or hero. Bosses themselves never break.", 0.01f, string.Empty);
            // At the default 0.04 per second, a steady climb across the 0.30 gap from 0.25 to 0.55
            // takes 7.5 s, which is shorter than the 12 s minimum fall-back.
            RecoveryPerSecond = Cfg.Float(S08, "RecoveryPerSecond", 0.04f, 0f, 0.5f, "Morale recovery",
                "How fast morale climbs back when things improve. Losses always bite faster than recovery.", 0.005f, "/s");
            // Bounded 5–100 m; this is a walking distance, as with every movement in this mod.
            RallyDistance = Cfg.Float(S08, "RallyDistance", 25f, 5f, 100f, "Fall-back distance",
                "How far a broken squad falls back before regrouping.", 1f, " m");

            // ---------------- 09 - Player Squads ----------------
            Stance = Cfg.Enum<PlayerStance>(S09, "PlayerStance", PlayerStance.Defensive, "Idle squad stance",
                "What your squads do when they have NO order. Vanilla = only fight what walks into them. Defensive = also walk back to where you left them after a chase. Guard = also move to defend buildings under attack within the guard radius, then return. Any order you give always overrides this.");
            // Only the Guard stance reads this; Defensive uses the leash distance alone.
            GuardRadius = Cfg.Float(S09, "GuardRadius", 22f, 5f, 80f, "Guard radius",
                "Guard stance: how far from their post your idle squads will go to defend a building.", 1f, " m");
            // The default 45 m is about twice the 22 m guard radius, so a squad defending a
            // building at the edge of its radius still has room to chase before being called back.
            LeashDistance = Cfg.Float(S09, "LeashDistance", 45f, 10f, 200f, "Leash distance",
                "Defensive and Guard stances: if a squad has been drawn farther than this from its post, it returns.", 1f, " m");

            // ---------------- 10 - Towers ----------------
            TowerMode = Cfg.Enum<TowerTargeting>(S10, "TowerTargeting", TowerTargeting.Smart, "Tower targeting",
                "Smart = score every enemy in range (siege engines, wall-breakers, wounded, closest to your keep) and shoot the best one you can actually see. Vanilla = a random enemy in range.");
            // All three tower priorities share a 0–3 range; 0 removes that factor's preference.
            TowerSiegePriority = Cfg.Float(S10, "TowerSiegePriority", 1.5f, 0f, 3f, "Priority: siege & breakers",
                "How much towers prefer siege engines and enemies attacking your buildings.", 0.05f, string.Empty);
            TowerWoundedPriority = Cfg.Float(S10, "TowerWoundedPriority", 1.0f, 0f, 3f, "Priority: wounded",
                "How much towers prefer finishing off hurt enemies.", 0.05f, string.Empty);
            TowerKeepThreatPriority = Cfg.Float(S10, "TowerKeepThreatPriority", 1.0f, 0f, 3f, "Priority: near your keep",
                "How much towers prefer enemies closest to your keep.", 0.05f, string.Empty);
            // A 0–1 chance per re-think. At 0.85 a tower keeps its target 85 % of the time and
            // reconsiders on about 15 %, roughly three re-thinks in twenty.
            TowerStickiness = Cfg.Float(S10, "TowerStickiness", 0.85f, 0f, 1f, "Tower target loyalty",
                "Chance a tower keeps its current target on each re-think. The game uses 0.85.", 0.01f, string.Empty);

            // ---------------- 11 - GOAP Planner ----------------
            PlannerNodesPerFrame = Cfg.Int(S11, "PlannerNodesPerFrame", 800, 50, 20000, "Planner work per frame",
                "How many search steps the route/breach planner may take each frame (the CAPN 'searches per frame'). Higher = plans arrive sooner; lower = smoother frame times.", string.Empty);
            // Together with the per-frame work above: a plan that uses its full 8000 steps at 800
            // per frame takes 10 frames. At the extremes, 60000 steps at 50 per frame would take
            // 1200 frames.
            PlannerMaxNodes = Cfg.Int(S11, "PlannerMaxNodes", 8000, 200, 60000, "Planner search depth",
                "Maximum search steps for one plan before the best partial plan is used (CAPN 'max search depth').", string.Empty);
            // Bounded 4–512 requests; anything beyond the limit walks straight toward its goal
            // instead of waiting.
            PlannerQueueLimit = Cfg.Int(S11, "PlannerQueueLimit", 64, 4, 512, "Planner queue size",
                "How many plan requests may wait at once. Extra requests fall back to walking toward the goal.", string.Empty);

            // ---------------- 12 - Performance ----------------
            SpatialGrid = Cfg.Bool(S12, "SpatialGrid", true, "Spatial grid",
                "Finds nearby enemies with a grid instead of checking every unit on the map for every squad every second. Returns exactly the same enemies, in the same order.");
            // Only used when the spatial grid above is on.
            GridCellSize = Cfg.Float(S12, "GridCellSize", 8f, 2f, 40f, "Grid cell size",
                "Size of one grid cell. Around 8 m suits Reignfall's 10-40 m search ranges.", 0.5f, " m");
            PathCache = Cfg.Bool(S12, "PathCache", true, "Path-length cache",
                "Remembers recent path-length answers for a moment. Squads ask the same questions many times a second.");
            // The precision, lifetime and size entries below only matter while the path cache
            // above is on.
            PathCacheCell = Cfg.Float(S12, "PathCacheCell", 1f, 0.25f, 5f, "Path cache precision",
                "Start and end points within this distance share a cached answer. Smaller = more exact, fewer hits.", 0.05f, " m");
            PathCacheSeconds = Cfg.Float(S12, "PathCacheSeconds", 1f, 0.1f, 10f, "Path cache lifetime",
                "How long a cached answer is trusted. Any building placed or removed clears the cache instantly.", 0.1f, " s");
            // Because the cache is emptied rather than trimmed when full, a bigger limit means
            // fewer full resets in large battles.
            PathCacheMaxEntries = Cfg.Int(S12, "PathCacheMaxEntries", 4096, 256, 65536, "Path cache size",
                "Maximum remembered answers. The cache is cleared when full.", string.Empty);
            // Filed under Performance although it belongs with coroutine batching; the explanation
            // ties it to that switch.
            BatchMovementSampling = Cfg.Bool(S12, "BatchMovementSampling", true, "Batch soldier speed sampling",
                "Part of coroutine batching: one end-of-frame pass measures every soldier's speed for the animations.");
            // The arrow counterpart of the soldier sampling switch above.
            BatchProjectileSampling = Cfg.Bool(S12, "BatchProjectileSampling", true, "Batch arrow sampling",
                "Part of coroutine batching: one end-of-frame pass orients every arrow and missile.");
            // The sweep runs every 5 s by default and is bounded 1–60 s.
            RegistrySweepSeconds = Cfg.Float(S12, "RegistrySweepSeconds", 5f, 1f, 60f, "Memory clean-up interval",
                "How often the mod forgets units and squads that no longer exist.", 0.5f, " s");

            // ---------------- 13 - Cross-Mod Link ----------------
            LinkEnable = Cfg.Bool(S13, "LinkEnable", true, "Listen to the other Ungodly mods",
                "Lets Ungodly Living Economy and TorreNex influence this mod (see the two strengths below). If they are not installed nothing changes.");
            // Sharing is separate from listening, so this mod can share its battle state without
            // being affected by the others, or the other way round.
            LinkPublish = Cfg.Bool(S13, "LinkPublish", true, "Share battle state",
                "Shares battle pressure, morale and front-line distance with the other Ungodly mods so they can react.");
            // Saved as "EconomyToMorale". A 0–1 strength that is still subject to the cap in
            // LinkMaxEffect.
            LinkEconToMorale = Cfg.Float(S13, "EconomyToMorale", 0.5f, 0f, 1f, "Economy -> your morale",
                "How much your town's mood and food supply lift or sink your soldiers' morale. 0 = none.", 0.05f, string.Empty);
            // Saved as "WavesToAggression", also capped by LinkMaxEffect.
            LinkWavesToAggression = Cfg.Float(S13, "WavesToAggression", 0.5f, 0f, 1f, "Wave director -> invader resolve",
                "How much the Wave Spawner's difficulty director and boss waves stiffen invader morale. 0 = none.", 0.05f, string.Empty);
            // The cap is 0.15 by default, and 0.5 at most even when raised to its upper bound.
            LinkMaxEffect = Cfg.Float(S13, "LinkMaxEffect", 0.15f, 0f, 0.5f, "Largest cross-mod effect",
                "Hard cap on any single cross-mod influence (0.15 = at most 15 %). Keeps every mod in charge of its own job.", 0.01f, string.Empty);

            // ---------------- 14 - Coroutines (MEC Pro) ----------------
            MecSegment = Cfg.Enum<MecSegmentChoice>(S14, "Segment", MecSegmentChoice.GameClockManual, "Coroutine clock",
                "Which clock the AI's timed thinking follows. GameClockManual (recommended) = Reignfall's own clock, so AI pauses and fast-forwards with the game. Update / SlowUpdate / RealtimeUpdate = Unity clocks that keep running while paused. Changing it restarts the AI routines.");
            // Saved as "SlowUpdateRate". The default 1f/7f keeps full precision instead of a
            // rounded decimal, and the increment is 0.001 s.
            MecSlowUpdateRate = Cfg.Float(S14, "SlowUpdateRate", 1f / 7f, 0.008f, 1f, "SlowUpdate interval",
                "Only matters if the clock above is SlowUpdate: seconds between slow ticks.", 0.001f, " s");
            // Saved as "ProfilerTags" and off by default.
            MecProfilerTags = Cfg.Bool(S14, "ProfilerTags", false, "Profiler tags",
                "Labels each coroutine in the Unity profiler (development use; tiny overhead).");

            // ---------------- 15 - Interface ----------------
            ToggleKey = Cfg.Key(S15, "ToggleKey", KeyCode.F9, "Open/close key",
                "Key that opens this window. Wave Spawner uses F7 and Living Economy F8, so all three can be open at once.");
            // The explanation describes the pause as shared with the other mods, so closing this
            // window alone may not unpause the game.
            PauseWhileOpen = Cfg.Bool(S15, "PauseWhileOpen", true, "Pause while open",
                "Pauses the game while this window is open. Shared fairly with the other Ungodly mods: the game stays paused while ANY of their windows wants it paused.");
            // A multiplier from 0.6 to 2.5 that also scales the width and height below.
            UiScale = Cfg.Float(S15, "UiScale", 1f, 0.6f, 2.5f, "Window scale",
                "Makes the window and its text bigger or smaller.", 0.05f, "x");
            // Cfg.Int gets " px" as its unit. At the default 1000 px and a window scale of 1.5,
            // the window spans 1500 px on screen.
            WindowWidth = Cfg.Int(S15, "WindowWidth", 1000, 640, 2400, "Window width",
                "Width of this settings window in pixels, before the window scale above is applied. Widen it on big screens.", " px");
            // Bounded 420–1600 px before scaling; at scale 0.6 the default 740 px shows as 444 px.
            WindowHeight = Cfg.Int(S15, "WindowHeight", 740, 420, 1600, "Window height",
                "Height of this settings window in pixels, before the window scale above is applied. Shorten it on small screens.", " px");
            // Off leaves only the short labels in the window.
            ShowExplanations = Cfg.Bool(S15, "ShowExplanations", true, "Show explanations",
                "Shows these plain-English explanations under every setting in the window.");

            // ---------------- 16 - Diagnostics ----------------
            DiagOverlay = Cfg.Bool(S16, "DiagOverlay", false, "Diagnostics overlay",
                "Small always-on panel: managed squads, plans, rescues, blocked teleports and frame cost.");
            // Saved as "OverlayCorner"; it only matters while the overlay above is on.
            OverlayPos = Cfg.Enum<OverlayCorner>(S16, "OverlayCorner", OverlayCorner.TopRight, "Overlay corner",
                "Which screen corner the diagnostics overlay sits in.");
            // On by default, so the audit result appears in the log at every launch.
            SelfAuditOnStart = Cfg.Bool(S16, "SelfAuditOnStart", true, "Start-up self audit",
                "On launch, checks every game method and field this mod relies on and writes the result to the log.");
            // Off by default because it logs every failure and rescue.
            LogNavFailures = Cfg.Bool(S16, "LogNavFailures", false, "Log path failures",
                "Logs every unreachable destination and every stuck rescue (verbose; for troubleshooting).");
            // Off by default, like the path-failure log above.
            LogDecisions = Cfg.Bool(S16, "LogDecisions", false, "Log squad decisions",
                "Logs every squad plan change and every morale break/rally.");
            // On by default, unlike the other two diagnostic logs.
            LogWalkOuts = Cfg.Bool(S16, "LogWalkOuts", true, "Log walk-outs",
                "Logs each time units are walked out of a building footprint or closing gate.");

            // Bound under S07 although it is declared last, after the diagnostics, so the
            // configuration file stores it with the Siege AI settings.
            EdgeRecovery = Cfg.Bool(S07, "EdgeRecovery", true, "Rescue Waves Stuck At The Map Edge",
                "Invaders that spawn on ground they cannot plan a route from - map borders, shorelines, cliff edges - are sent to the nearest tile they CAN march from, so they walk into the map instead of standing where they spawned. They walk there; nothing is ever teleported. OFF = they behave exactly as the game leaves them.");
            // Measured in map tiles, not metres, and bounded 2–64. Cfg.Int gets " tiles" as its
            // unit suffix.
            EdgeRecoveryRadius = Cfg.Int(S07, "EdgeRecoveryRadius", 16, 2, 64, "Rescue Search Distance",
                "How far out, in map tiles, to look for ground a stranded wave can march from. Higher searches further from awkward spawns; lower gives up sooner and leaves them to the game.", " tiles");
        }
    }
}
