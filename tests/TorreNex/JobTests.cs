/*
 * Each test builds settings text from section snippets, runs the example host through HostRun.Run
 * for a set number of frames with scripted input, then asserts on the log it returns. The --press,
 * --click and --set arguments name a target before the @ and a number after it on the same scale
 * as --gui, and HostRun.Gui(log, n) reads back the snapshot asked for by --gui n. Fast, Small and
 * Verbose are joined to each test's own keys by plain string concatenation. The settings window
 * test reads the saved file from HostRun.LastDir straight after its run.
 */
using System.IO;
using System.Numerics;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Each of TorreNex's jobs, run in the example host on settings of its own.</summary>
public class TorreNexJobTests
{
    /// <summary>
    /// Every wave delay is 30s with a 15s floor, and the cross-mod link is off; tests that add Fast
    /// reach wave 3 within 40000 frames.
    /// </summary>
    const string Fast = "[02 - Wave Pacing]\nWaveDelaySeconds = 30\nMinimumWaveDelay = 15\nBossWaveDelaySeconds = 30\n[17 - Cross-Mod Link]\nLinkEnable = false\n";
    /// <summary>
    /// A threat budget of 1 that never grows and one or two squads a wave, so each wave stays tiny,
    /// as in the Hybrid run composing exactly 2 squads.
    /// </summary>
    const string Small = "[03 - Wave Composition]\nThreatBudgetBase = 1\nThreatBudgetPerWave = 0\nMinimumSquadsPerWave = 1\nMaximumSquadsPerWave = 2\n";
    /// <summary>
    /// Verbose logging plus a line per spawn; FrontPositions parses those Spawned lines, and the
    /// placement tests expect the detailed rejection messages.
    /// </summary>
    const string Verbose = "[01 - General]\nLogLevel = Verbose\n[16 - Diagnostics]\nLogEverySpawn = true\n";

    /// <summary>
    /// Passes the settings file name and its text as one pair, followed by the host arguments;
    /// every test uses the same file name, which the first test reads back after saving.
    /// </summary>
    static string Run(string cfg, params string[] args) { return HostRun.Run(new[] { "com.jalvarix.torrenex.cfg", cfg }, args); }

    [Fact]
    public void SettingsWindowEditsResetsSavesAndCloses()
    {
        // The script opens the window with F7 at 60 and resets the Interface category, which drops
        // WindowHeight 700 and leaves ScreenOverlay as the one customised value at 65. It then
        // resets everything, edits four settings and rebinds the toggle key to F8. A second rebind
        // is cancelled with Escape, and the row's Reset returns the key to F7. Last, it picks
        // Hybrid through the search box, saves and closes.
        string log = Run("[16 - Diagnostics]\nScreenOverlay = true\n[15 - Interface]\nWindowHeight = 700\n",
            "--press", "F7@60", "--gui", "61", "--click", "15 - Interface@62", "--click", "Reset This Category@64", "--gui", "65",
            "--click", "Reset Everything@66", "--gui", "67",
            "--set", "Pause The Game While Open=true@70", "--set", "Window Height=800@70", "--set", "Interface Scale=1.5@70",
            "--set", "Window Width=99999@70", "--click", "F7@72", "--press", "F8@74", "--gui", "75",
            "--click", "F8@76", "--gui", "77", "--press", "Escape@78", "--gui", "79", "--click", "Reset@80", "--gui", "81",
            "--set", "Search=composition mode@82", "--click", "Hybrid@84", "--gui", "85",
            "--click", "Save To Config File@86", "--click", "Close@88", "--gui", "89", "--frames", "90");
        string open = HostRun.Gui(log, 61);
        Assert.Contains("== TorreNex  v1.1.0 ==", open);
        Assert.Contains("Last wave: basic=0", open);                      // live status strip
        Assert.Contains("Placement attempts last wave: 0", open);         // corner overlay
        Assert.Contains("1 setting(s) customised", HostRun.Gui(log, 65));
        Assert.Contains("All settings at default", HostRun.Gui(log, 67));
        // Reset Everything sets ScreenOverlay back to its default, so the corner overlay present
        // at 61 is gone by 67.
        Assert.DoesNotContain("Placement attempts", HostRun.Gui(log, 67));
        string edited = HostRun.Gui(log, 75);
        // Clicking F7 at 72 and pressing F8 at 74 rebinds the toggle key.
        Assert.Contains("[F8]", edited);
        Assert.Contains("<slider 1.5 in 0.6..2.5>", edited);
        Assert.Contains("<slider 3200 in 520..3200>", edited);            // 99999 typed, held to the range
        Assert.Contains("Press any key...", HostRun.Gui(log, 77));
        Assert.Contains("[F8]", HostRun.Gui(log, 79));                    // Escape cancelled the rebinding
        Assert.Contains("[F7]", HostRun.Gui(log, 81));                    // the row's Reset
        Assert.Contains("{Vanilla | BudgetCurve | *Hybrid*}", HostRun.Gui(log, 85));
        Assert.Contains("[Info:TorreNex] Configuration saved by user.", log);
        // Close at 88 hides the window, so the snapshot at 89 has no title line.
        Assert.DoesNotContain("== TorreNex", HostRun.Gui(log, 89));
        // The saved file holds what survived the script: WindowWidth 99999 held to 3200, and
        // ToggleKey F7, because the row Reset at 80 undid the F8 binding.
        string cfg = File.ReadAllText(Path.Combine(HostRun.LastDir, "BepInEx", "config", "com.jalvarix.torrenex.cfg"));
        foreach (var line in new[] { "CompositionMode = Hybrid", "InterfaceScale = 1.5", "WindowHeight = 800", "WindowWidth = 3200", "PauseGameWhileOpen = true", "ToggleKey = F7" })
            Assert.Contains(line, cfg);
    }

    [Fact]
    public void CompositionVanillaBudgetCurveAndHybrid()
    {
        // Vanilla mode with a boss on every wave: the mod logs no composition line, and the game's
        // own squads deploy.
        string vanilla = Run(HostRun.FirstWaveAt20s + "[03 - Wave Composition]\nCompositionMode = Vanilla\n[05 - Boss Rules]\nBossEveryNWaves = 1\n", "--frames", "1500");
        Assert.DoesNotContain("composed:", vanilla);
        Assert.Contains("Wave 1 deployed: 3 squad(s)", vanilla);          // the game's two squads and its boss
        // Elite is the only weighted tier and is unlocked from wave 1, yet a budget of 40 yields
        // only elite=2, the MaxElitesPerWave cap; boss=2 comes from BossesPerBossWave 2.
        string budget = Run(HostRun.FirstWaveAt20s + "[03 - Wave Composition]\nThreatBudgetBase = 40\nMaximumSquadsPerWave = 5\n[04 - Tier Balance]\nWeightBasicEarly = 0\n" +
            "WeightAdvancedEarly = 0\nWeightEliteEarly = 1\nUnlockWaveElite = 1\nMaxElitesPerWave = 2\n[05 - Boss Rules]\nBossEveryNWaves = 1\n" +
            "BossesPerBossWave = 2\nBossEscortSquads = 1\n", "--frames", "1500");
        Assert.Contains("Wave 1 [Medium/BOSS] composed: basic=1 adv=0 elite=2 siege=0 boss=2 scripted=1 (total 6)", budget);
        // Hybrid on the Small budget with wave 3 as the final wave and no boss waves, so the
        // final-wave filler shows up as scripted squads.
        string hybrid = Run(Fast + Small + "[03 - Wave Composition]\nCompositionMode = Hybrid\nMaximumSquadsPerWave = 2\n" +
            "[02 - Wave Pacing]\nFinalWaveNumber = 3\n[05 - Boss Rules]\nBossEveryNWaves = 0\n", "--frames", "40000");
        Assert.Contains("Wave 1 [Medium] composed: basic=1 adv=1 elite=0 siege=0 boss=0 scripted=0 (total 2)", hybrid);
        Assert.Matches(@"Wave 3 \[Medium\] composed: .* scripted=2 \(total 4\)", hybrid);   // final-wave filler
    }

    /// <summary>The host's keep, at the map's centre, away from the world's origin.</summary>
    static readonly Vector3 Keep = new Vector3(96f, 0f, 48f);

    /// <summary>
    /// Exactly 3 fronts and 30 squads, with no jitter and no separation so that a front's squads
    /// share one point. A squad cap of 40 keeps any squad from being held back.
    /// </summary>
    static Vector3[] FrontPositions(string mode)
    {
        string log = Run(HostRun.FirstWaveAt20s + Verbose + "[06 - Attack Fronts]\nFrontSelectionMode = " + mode + "\nAttackFrontsMin = 3\nAttackFrontsMax = 3\n" +
            "[07 - Spawn Placement]\nSpawnPattern = RandomPoint\nRandomJitter = 0\nMinSquadSeparation = 0\n[03 - Wave Composition]\nMinimumSquadsPerWave = 30\n" +
            "[10 - Performance]\nActiveSquadLimit = 40\n", "--frames", "1500");
        Assert.Contains("Wave 1 deployed: 30 squad(s) across 3 front(s)", log);
        // Only x and z are taken, with y set to 0 like the keep's. Distinct uses System.Numerics
        // exact equality, leaving one point per front in the order first logged.
        return Regex.Matches(log, @"Spawned \w+ \[\w+\] at \(([-\d.]+), [-\d.]+, ([-\d.]+)\)")
            .Select(m => new Vector3(float.Parse(m.Groups[1].Value), 0f, float.Parse(m.Groups[2].Value))).Distinct().ToArray();
    }

    [Fact]
    public void FrontsFollowEachSelectionMode()
    {
        Assert.Equal(3, FrontPositions("Vanilla").Length);
        var spread = FrontPositions("MaxSpread");
        // a == b is System.Numerics exact equality and only lets each point pass against itself;
        // every other pair of fronts must be more than 60 apart.
        Assert.True(spread.All(a => spread.All(b => a == b || (a - b).Length() > 60f)));
        var cluster = FrontPositions("Clustered");
        // Clustered puts all three fronts within 15 of one another.
        Assert.True(cluster.All(a => cluster.All(b => (a - b).Length() < 15f)));
        Assert.Equal(2, FrontPositions("RoadBiased").Count(p => p.Z == Keep.Z));   // both road ends of the border
        // Opposite sides of the town: the first two fronts mirror each other about the keep.
        var opposite = FrontPositions("OppositeSides");
        // For example, fronts at (40, 0, 20) and (152, 0, 76) sum to (192, 0, 96), twice the keep,
        // so the check passes within 0.1.
        Assert.True((opposite[0] + opposite[1] - 2f * Keep).Length() < 0.1f);
    }

    [Fact]
    public void PlacementValidatesPingsStaggersAndFallsBack()
    {
        // A boss wave with two fronts and at least 8 squads on a 2-unit grid. Obstacles are
        // checked 2.5 around each spot on the Default and Rocks layers, with four tries per squad.
        string cfg = HostRun.FirstWaveAt20s + Verbose + "[05 - Boss Rules]\nBossEveryNWaves = 1\n[10 - Performance]\nMaxPingsPerWave = 3\n[06 - Attack Fronts]\nAttackFrontsMin = 2\n" +
            "AttackFrontsMax = 2\n[03 - Wave Composition]\nMinimumSquadsPerWave = 8\n[07 - Spawn Placement]\nSpawnPattern = Grid\nGridSpacing = 2\n" +
            "MinSquadSeparation = 0\nBorderSearchRadius = 0\n[08 - Spawn Validation]\nObstacleLayerNames = Default, Rocks\nObstacleCheckRadius = 2.5\nMaxPlacementAttempts = 4\n";
        // With the fallback off, a squad whose four tries all fail is skipped, so the deployed
        // count stays a single digit and a skipped count is logged.
        string log = Run(cfg + "FallbackToStockPosition = false\n", "--frames", "1500");
        Assert.Contains("[Warning:TorreNex] Obstacle layer \"Rocks\" does not exist in this build; ignoring it.", log);
        Assert.Contains("no valid position after 4 attempt(s), last rejection = Obstacle.", log);
        Assert.Matches(@"Wave 1 deployed: \d squad\(s\) across 2 front\(s\), 0 held as reinforcements, \d skipped", log);
        // The ping count equals MaxPingsPerWave, 3, even though more squads deploy.
        Assert.Equal(3, Regex.Matches(log, @"\[Game\] Minimap ping").Count);
        Assert.Contains("[Game] Boss entrance sound:", log);
        // Each front's squads share a goal and an attack delay; the second front attacks later.
        var fronts = Regex.Matches(log, @"\[Host\] Enemy \w+ stands at .*, goal ([\w ]+), attacks in ([\d.]+)s")
            .Select(m => (m.Groups[1].Value, float.Parse(m.Groups[2].Value))).Distinct().ToArray();
        Assert.Equal(2, fronts.Length);
        Assert.NotEqual(fronts[0].Item1, fronts[1].Item1);
        // The two fronts' attack delays must be at least 30 seconds apart.
        Assert.True(fronts.Max(f => f.Item2) - fronts.Min(f => f.Item2) >= 30f);
        // A ring thrown past the map edge: tiles off the map or in the town are refused, and the
        // stock position near the front takes over when allowed.
        string ring = HostRun.FirstWaveAt20s + Verbose + "[03 - Wave Composition]\nMinimumSquadsPerWave = 8\n[07 - Spawn Placement]\nSpawnPattern = Ring\nPatternRadius = 80\n" +
            "PatternInnerRadius = 70\n[08 - Spawn Validation]\nMaxPlacementAttempts = 4\n";
        // With inner radius 70 and outer radius 80, and the fallback off, the last rejection
        // logged is OffMap.
        Assert.Contains("last rejection = OffMap.", Run(ring + "FallbackToStockPosition = false\n", "--frames", "1500"));
        // Without the FallbackToStockPosition key, all 8 squads still deploy and none is held.
        Assert.Matches(@"Wave 1 deployed: 8 squad\(s\) across \d front\(s\), 0 held as reinforcements, took", Run(ring, "--frames", "1500"));
    }

    /// <summary>
    /// Runs once with MEC coroutines and once without; both paths must release held squads in the
    /// same steps.
    /// </summary>
    [Theory]
    [InlineData("true")]
    [InlineData("false")]
    public void ReinforcementsWaitForRoomUnderTheCap(string mec)
    {
        // A cap of 2 lets 2 of wave 1's four squads deploy and holds the other 2. Batches of 1
        // send them one at a time, giving "sent 1, 1 still waiting" and then "sent 1, 0 still
        // waiting".
        string log = Run(Verbose + Fast + "[10 - Performance]\nActiveSquadLimit = 2\nFrameTimeBudgetMs = 0\n[09 - Reinforcements]\nGracePeriodAfterWaveStart = 5\nSquadsPerBatch = 1\n" +
            "[14 - Coroutines (MEC Pro)]\nUseMecCoroutines = " + mec + "\n", "--frames", "7200");
        Assert.Contains("Wave 1 deployed: 2 squad(s)", log);
        Assert.Contains("2 held as reinforcements", log);
        Assert.Contains("[Info:TorreNex] Reinforcements: sent 1, 1 still waiting.", log);
        Assert.Contains("[Info:TorreNex] Reinforcements: sent 1, 0 still waiting.", log);
    }

    [Fact]
    public void PacingSetsTheCountdownBossesStagesAndTheFinalWave()
    {
        // The director is off, so the delays follow the pacing keys alone. Bosses fall on even
        // waves, and the stage advances every 2 waves.
        string log = Run(Fast + "[02 - Wave Pacing]\nBossWaveDelaySeconds = 50\nDelayChangePerWave = -8\nMinimumWaveDelay = 35\nFirstWaveDelayMultiplier = 2\n" +
            "FinalWaveNumber = 3\n[03 - Wave Composition]\nCompositionMode = Vanilla\n[05 - Boss Rules]\nBossEveryNWaves = 2\nWavesPerStage = 2\n" +
            "[13 - Endless Mode]\nEndlessBossEveryNWaves = 0\nEndlessMinimumCountdown = 30\n[11 - Adaptive Director]\nDirectorStrategy = Off\n", "--frames", "40000");
        // A new game's first countdown: 30 x 2, set as TorreNex's reset patch ran.
        Assert.Contains("[Info:TorreNex] Invasion reset — mod state cleared.\n[Info:TorreNex] Wave 1 incoming in 60s.\n", log);
        Assert.Contains("[Game] Wave 1 repelled.\n[Info:TorreNex] Wave 2 incoming in 42s (BOSS).\n", log);   // boss wave 2 next: 50 - 8
        Assert.Contains("[Game] Boss entrance sound:", log);
        Assert.Contains("[Host] Enemy Swordsmen", log);                           // wave 2 is stage 1: the game sends its Advanced tier
        Assert.Contains("[Game] Victory: endless mode.", log);
        Assert.Contains("[Info:TorreNex] Endless mode engaged", log);
        Assert.Contains("[Info:TorreNex] Wave 3 incoming in 35s.", log);          // 30 - 16, held at the minimum
    }

    [Fact]
    public void BossPickAvoidsRepeatsThenLocksTheFinalBoss()
    {
        // A boss on every wave, with the final boss locked from wave 3. Only two picks are logged
        // before the lock, and they must differ.
        string log = Run(Verbose + Fast + Small + "[05 - Boss Rules]\nBossEveryNWaves = 1\nFinalBossLockInWave = 3\n", "--frames", "30000");
        var picks = Regex.Matches(log, @"Next boss selected: (\w+)").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(2, picks.Length);
        Assert.NotEqual(picks[0], picks[1]);
        int locked = log.IndexOf("Final boss locked in at wave 3 (threshold 3).");
        Assert.True(locked > 0);
        // The first boss entrance logged after the lock message must name Giant.
        Assert.StartsWith("[Game] Boss entrance sound: Giant", log.Substring(log.IndexOf("[Game] Boss entrance sound:", locked)));
    }

    [Fact]
    public void HealthScalesEnemiesOnly()
    {
        string log = Run(HostRun.FirstWaveAt20s + "[12 - Enemy Scaling]\nGlobalHealthMultiplier = 2\nHealthMultiplierBasic = 1.5\n", "--frames", "1500");
        // Defenders keep 200 per troop and 1200 max even though the global multiplier is 2.
        Assert.Matches(@"\[Host\] Defenders Guard stands at .*: max health 1200 \(troop 200, health 200\)", log);
        // Each troop by 2 x 1.5, a fresh one at full health; the squad's max is its four troops' scaled total.
        Assert.Matches(@"\[Host\] Enemy Raiders stands at .*: max health 720 \(troop 180, health 180\)", log);
    }

    [Fact]
    public void DirectorStepsWithinItsBoundsAndReachesBudgetHealthAndPacing()
    {
        // Budget 3, no health growth per wave, and the Advanced tier held until wave 50. Any clear
        // under 1800 seconds counts as fast, and the multiplier may not pass HardestAllowed 1.1.
        string log = Run(Fast + "[02 - Wave Pacing]\nDelayChangePerWave = 0\n[05 - Boss Rules]\nBossEveryNWaves = 0\n[03 - Wave Composition]\nThreatBudgetBase = 3\n" +
            "ThreatBudgetPerWave = 0\nMinimumSquadsPerWave = 1\n[04 - Tier Balance]\nUnlockWaveAdvanced = 50\n[12 - Enemy Scaling]\nHealthGainPerWave = 0\n[11 - Adaptive Director]\nHardestAllowed = 1.1\n" +
            "AdjustEnemyHealth = true\nFastClearSeconds = 1800\nSlowClearSeconds = 3600\n[16 - Diagnostics]\nLogDirectorDecisions = true\n", "--frames", "20000");
        Assert.Contains("[Info:TorreNex] Director: x1.00 -> x1.08 (cleared fast", log);
        // The second step stops at the 1.10 ceiling.
        Assert.Contains("[Info:TorreNex] Director: x1.08 -> x1.10 (cleared fast", log);
        Assert.Contains("[Info:TorreNex] Wave 2 incoming in 28s.", log);                 // 30 / 1.08
        Assert.Matches(@"Wave 2 \[Medium\] composed: .* budget [\d.]+/2\.3 director x1\.08", log);
        // The Raiders' troop health of 60 (180 in the health test at x3) times 1.08 gives 64.8,
        // logged as 65.
        Assert.Matches(@"\[Host\] Enemy (Raiders .*\(troop 65,|Spearmen .*\(troop 87,)", log);   // x1.08
    }

    [Fact]
    public void SquadCapOverrideTakesTheEndlessBonusOnceAndIsRestored()
    {
        // Master Enable goes off at 30000, the window is captured at 30060, and the switch goes
        // back on at 30061.
        string log = Run(Verbose + Fast + Small + "[02 - Wave Pacing]\nFinalWaveNumber = 3\n[05 - Boss Rules]\nBossEveryNWaves = 0\n" +
            "[10 - Performance]\nActiveSquadLimit = 3\n[13 - Endless Mode]\nEndlessExtraSquadSlots = 2\n[16 - Diagnostics]\nScreenOverlay = true\n",
            "--press", "F7@29990", "--set", "Master Enable=false@30000", "--gui", "30060", "--set", "Master Enable=true@30061", "--frames", "40000");
        // The configured cap of 3 replaces the game's default of 10.
        Assert.Contains("[Info:TorreNex] Active squad limit set to 3 (game default was 10).", log);
        // The endless bonus is added once: 3 + EndlessExtraSquadSlots 2 = 5.
        Assert.Contains("[Info:TorreNex] Endless mode engaged — squad cap now 5.", log);
        Assert.Contains("cap 10", HostRun.Gui(log, 30060));                       // the master switch off: the game's own cap within a second
        // The host reports the game's own 10 at quit, even though the master switch was turned
        // back on at 30061.
        Assert.Contains("[Host] Active squad cap at quit: 10.", log);
    }

    [Fact]
    public void OpenWindowPausesTheGameClock()
    {
        // F7 at 60 opens the window with PauseGameWhileOpen on. The snapshots at 100 and 600 fall
        // while it is open, and the one at 1000 falls after Close at 601.
        string log = Run(HostRun.FirstWaveAt20s + "[15 - Interface]\nPauseGameWhileOpen = true\n[16 - Diagnostics]\nScreenOverlay = true\n",
            "--press", "F7@60", "--gui", "100", "--gui", "600", "--click", "Close@601", "--gui", "1000", "--frames", "1000");
        Assert.Contains("next wave in 19s", HostRun.Gui(log, 100));
        Assert.Contains("next wave in 19s", HostRun.Gui(log, 600));
        // Both open snapshots read 19s, so the countdown stood still; it only drops to 14s after
        // the window closes.
        Assert.Contains("next wave in 14s", HostRun.Gui(log, 1000));
    }

    [Fact]
    public void MasterSwitchOffLeavesTheGamesOwnWaves()
    {
        // The master switch is off and a cap of 2 is configured: the mod must neither set the cap
        // nor compose, deploy or announce waves.
        string log = Run("[01 - General]\nMasterEnable = false\nLogLevel = Verbose\n[10 - Performance]\nActiveSquadLimit = 2\n", "--frames", "7200");
        Assert.Contains("[Game] Wave 1 attacks.", log);
        Assert.Contains("attacks in 5.0s", log);                                  // the game's own placement
        foreach (var line in new[] { "composed:", "deployed:", "incoming in", "Active squad limit" })
            Assert.DoesNotContain(line, log);
    }
}
