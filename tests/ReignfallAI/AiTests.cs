using System.IO;
using System.Linq;
using Xunit;

/// <summary>Ungodly Reignfall AI, run by the example host as it starts it (from Awake); settings
/// are written to its config file first, as a user would.</summary>
public class ReignfallAiTests
{
    const string Cfg = "com.jalvarix.ungodlyreignfallai.cfg";
    const string Tag = "[Info:Ungodly Reignfall AI] ";

    /// <summary>Runs the host with these settings (the first wave at 20 s) and opens the window on the Status page at the end; more options may come before.</summary>
    static string Run(string settings, int frames = 7200, string torreNex = "", int seed = 1, params string[] more)
    {
        var cfgs = new[] { Cfg, settings, "com.jalvarix.torrenex.cfg", HostRun.FirstWaveAt20s + torreNex };
        return HostRun.Run(cfgs, more.Concat(new[] { "--frames", frames.ToString(), "--press", "F9@" + (frames - 2), "--gui", (frames - 1).ToString(), "--seed", seed.ToString() }).ToArray());
    }

    /// <summary>The k-th number ("a / b / c") shown on the Status page after the label.</summary>
    static int N(string log, string label, int k = 0)
    {
        var lines = log.Split('\n').Select(l => l.Trim()).ToList();
        int i = lines.LastIndexOf(label);
        Assert.True(i >= 0, "no status line " + label);
        return int.Parse(lines[i + 1].Split('/')[k].Trim().Split(' ')[0]);
    }

    const string Warps = "Warps blocked (unit kept walking instead)", Jumps = "Teleport sentinel: jumps detected";
    const string Picks = "Melee / archer / tower target picks", Moves = "Moves evaluated", Routes = "Tile routes requested / walked / failed";
    /// <summary>TorreNex settings: rams in wave 1, this weight against basic troops' 10.</summary>
    const string Rams = "[04 - Tier Balance]\nUnlockWaveSiege = 1\nCostSiege = 1\nWeightSiegeEarly = ";
    /// <summary>A battle that repeats run for run: squads think one a frame and TorreNex spawns by
    /// count, neither on a budget of wall-clock time.</summary>
    const string Repeat = "[06 - Squad Tactics]\nSquadsPerFrame = 1\n", SpawnByCount = "[10 - Performance]\nFrameTimeBudgetMs = 0\n";

    [Fact]
    public void AwakePatchesTheGameAndAuditsItself()
    {
        string log = HostRun.Run("--frames", "60");
        Assert.Contains(Tag + "Ungodly Reignfall AI 1.0.4 by JalvaRix (MelvaTec) loaded: 29 patches applied, 0 failed, 133 settings.", log);
        Assert.Contains("Self audit: ", log);
        Assert.Contains("[ok]   all 29 Harmony patches applied", log);
        Assert.Contains("[ok]   method Squad.InvaderAttackBuildingCallback", log);
    }

    [Fact]
    public void SettingsWindowOnF9()
    {
        string log = HostRun.Run(new[] { Cfg, "[16 - Diagnostics]\nDiagOverlay = true\n" }, "--frames", "40", "--gui", "5",
            "--press", "F9@10", "--gui", "11", "--click", "About@12", "--gui", "13",
            "--set", "Search settings=roads@14", "--gui", "15", "--click", "OFF@16", "--gui", "17", "--click", "Reset@18", "--gui", "19",
            "--set", "Search settings=@20", "--click", "02 - Navigation@21", "--click", "HoldPosition@22", "--gui", "23",
            "--click", "Reset this page@24", "--click", "15 - Interface@25", "--gui", "26",
            "--click", "Reset EVERYTHING@27", "--gui", "28", "--click", "Yes, reset all@29", "--click", "Save@30", "--gui", "31",
            "--click", "02 - Navigation@32", "--set", "0.50=NaN@33", "--set", "0.35=99@34", "--gui", "35", "--press", "F9@36", "--gui", "37");
        Assert.Contains("warps blocked 0   walk-outs 0", HostRun.Gui(log, 5));
        string status = HostRun.Gui(log, 11);
        foreach (var s in new[] { "[Status]", "[01 - General]", "[16 - Diagnostics]", "[About]", "No teleportation", "Self audit" }) Assert.Contains(s, status);
        Assert.Contains("Author: JalvaRix (MelvaTec)", HostRun.Gui(log, 13));
        Assert.Contains("Search: \"roads\"", HostRun.Gui(log, 15));
        Assert.Contains("Soldiers prefer roads  *", HostRun.Gui(log, 17));
        Assert.DoesNotContain("Soldiers prefer roads  *", HostRun.Gui(log, 19));
        string nav = HostRun.Gui(log, 23);
        foreach (var s in new[] { "<slider 0.5 in 0.1..3>", "<field: 4>", "[+]", "[TileRoute]", "When a spot is unreachable  *", "2 of 133 settings changed" }) Assert.Contains(s, nav);
        string ui = HostRun.Gui(log, 26);
        Assert.Contains("[Change key]", ui);
        Assert.Contains("1 of 133 settings changed", ui);
        Assert.Contains("[Yes, reset all]", HostRun.Gui(log, 28));
        Assert.Contains("saved   |   0 of 133 settings changed", HostRun.Gui(log, 31));
        Assert.DoesNotContain("warps blocked", HostRun.Gui(log, 31));
        Assert.Contains("DiagOverlay = false", File.ReadAllText(Path.Combine(HostRun.LastDir, "BepInEx", "config", Cfg)));
        // A typed NaN is refused; a typed value past the range is clamped to its maximum.
        string typed = HostRun.Gui(log, 35);
        Assert.Contains("<slider 0.5 in 0.1..3>", typed);
        Assert.Contains("<slider 3 in 0.05..3>", typed);
        Assert.DoesNotContain("[Status]", HostRun.Gui(log, 37));
    }

    [Fact]
    public void NoTeleportWarpsBecomeWalks()
    {
        // Rams break in and kill defenders, whose replacements march from the keep.
        string log = Run("", 7200, Rams + "20\n");
        Assert.Contains(Tag + "Placing Barracks: ", log);
        Assert.Contains("Walk-out started for Guard troop(Clone) (gate closing)", log);
        Assert.True(N(log, Warps) > 0);
        int started = N(log, "Walk-outs started / finished"), done = N(log, "Walk-outs started / finished", 1);
        Assert.True(started > 0 && done == started, started + " / " + done);
        Assert.True(N(log, "Units walked out of closing gates") > 0);
        Assert.True(N(log, "Reinforcements marched from the keep") > 0);
        Assert.Equal(0, N(log, Jumps));
        // With enforcement off the game's own warps come back, and the sentinel sees them.
        string off = Run("[01 - General]\nEnforceNoTeleport = false\n");
        Assert.Equal(0, N(off, Warps));
        Assert.True(N(off, Jumps) > 0);
        Assert.Contains("Teleport sentinel: Guard troop(Clone) jumped", off);
    }

    [Fact]
    public void NavigationRepathsSnapsRescuesAndPlansRoutes()
    {
        // Near the end the window resets the Performance page, or everything: the path cache is emptied with them.
        const string Open = "F9@7100", Status = "Status@7104", Shut = "F9@7106";
        string log = Run("", 7200, "", 1, "--press", Open, "--gui", "7101", "--click", "12 - Performance@7102", "--click", "Reset this page@7103", "--click", Status, "--gui", "7105", "--press", Shut);
        string all = Run("", 7200, "", 1, "--press", Open, "--click", "Reset EVERYTHING@7102", "--click", "Yes, reset all@7103", "--click", Status, "--gui", "7105", "--press", Shut);
        foreach (var label in new[] { "Destinations moved onto walkable ground", "Stuck rescues", "Destinations proven unreachable", "Path cache hits / misses" })
            Assert.True(N(log, label) > 0, label);
        Assert.DoesNotContain("entries 0", HostRun.Gui(log, 7101));
        Assert.Contains("entries 0", HostRun.Gui(log, 7105));
        Assert.Contains("entries 0", HostRun.Gui(all, 7105));
        Assert.True(N(log, Routes, 1) > 0);
        // A longer re-path interval evaluates far fewer moves; holding position plans no routes.
        string lazy = Run("[02 - Navigation]\nRepathInterval = 3\n"), hold = Run("[02 - Navigation]\nUnreachablePolicy = HoldPosition\n");
        Assert.True(N(lazy, Moves) * 2 < N(log, Moves), N(lazy, Moves) + " vs " + N(log, Moves));
        Assert.Equal(0, N(hold, Routes));
        Assert.True(N(hold, "Destinations proven unreachable") > N(log, "Destinations proven unreachable"));
    }

    [Fact]
    public void CombatPicksScoredTargetsStepsAndShootsOnTheGameClock()
    {
        string log = Run("");
        Assert.True(N(log, Picks) > 0 && N(log, Picks, 1) > 0);
        Assert.True(N(log, "Footwork left / right  (the game: right only)") > 0 && N(log, "Footwork left / right  (the game: right only)", 1) > 0);
        Assert.True(N(log, "Flanking moves") > 0);
        Assert.True(N(log, "Archer shots scheduled on the game clock") > 0);
        // Certain back-steps leave no sideways footwork.
        string back = Run("[05 - Combat AI]\nBackstepChance = 100\nBackstepChanceClose = 100\n");
        Assert.Equal(0, N(back, "Footwork left / right  (the game: right only)") + N(back, "Footwork left / right  (the game: right only)", 1));
    }

    [Fact]
    public void FormationsTakeEachStyleAndAdaptiveChooses()
    {
        Assert.Contains("Guard(Clone) (Defenders, 6 troops): formation rows 6 spacing 1.5", Run("[04 - Formations]\nFormationStyle = Line\n", 600));
        Assert.Contains("Guard(Clone) (Defenders, 6 troops): formation rows 1-3-2 spacing 1.3", Run("[04 - Formations]\nFormationStyle = Wedge\n", 600));
        Assert.Contains("Guard(Clone) (Defenders, 6 troops): formation rows 2-2-2 spacing 1.5", Run("[04 - Formations]\nFormationStyle = Column\n", 600));
        // Adaptive: archers loose, guards standing in a box, invaders marching in a column.
        string log = Run("[04 - Formations]\nColumnWidth = 1\n", 1800);
        Assert.Contains("Bowmen(Clone) (Defenders, 5 troops): formation rows 3-2 spacing 2.0", log);
        Assert.Contains("Guard(Clone) (Defenders, 6 troops): formation rows 3-3 spacing 1.5", log);
        Assert.Contains("troops): formation rows 1-1-1-1 spacing 1.5; goal", log);
    }

    [Fact]
    public void SiegePlansBreachesTakesTheNearestTowerAndHitsBuildingsInRange()
    {
        string log = Run("", 3000);
        Assert.True(N(log, "Breach routes planned") > 0);
        Assert.Matches(@"attack building (Wall|Gate|Tower|House), tower Tower, hitting \w+", log);
    }

    [Fact]
    public void TowersPickScoredStickyTargets()
    {
        int fickle = N(Run("[10 - Towers]\nTowerStickiness = 0\n"), Picks, 2), loyal = N(Run("[10 - Towers]\nTowerStickiness = 1\n"), Picks, 2);
        Assert.True(loyal > 0 && loyal < fickle, loyal + " vs " + fickle);
    }

    [Fact]
    public void SquadsKiteRegroupEscortGuardLeashBreakAndRally()
    {
        // Two raider squads and two rams: in the battle of seed 41 a raider squad still stands when the rams come under attack.
        string log = Run(Repeat + "[16 - Diagnostics]\nLogDecisions = true\n", 7200, Rams + "10\n" + SpawnByCount, 41);
        foreach (var s in new[] { "-> Escort (escort siege engine)", "-> Kite (archers step back)" }) Assert.Contains(s, log);
        log = Run("[16 - Diagnostics]\nLogDecisions = true\n[03 - No Teleport]\nRegroupDistance = 8\n[08 - Morale]\nBreakThreshold = 0.6\nRoutSeconds = 3\nRecoverThreshold = 0.3\n" +
                  "[09 - Player Squads]\nPlayerStance = Guard\nGuardRadius = 40\nLeashDistance = 10\n");
        foreach (var s in new[] { "-> Regroup (regroup stragglers", "-> None (advance)", "-> Guard (defend building)", "-> ReturnToPost (leash: return to post)", "-> None (back at post)",
                                  ") breaks (morale", "-> Retreat (morale broke)", ") rallies" })
            Assert.Contains(s, log);
    }

    [Fact]
    public void SpatialGridAnswersAsTheGameAndSamplersRunAtEndOfFrame()
    {
        string grid = Run(Repeat, 3000, SpawnByCount), scan = Run(Repeat + "[12 - Performance]\nSpatialGrid = false\n", 3000, SpawnByCount);
        Assert.True(N(grid, "Grid rebuilds / enemy queries", 1) > 0);
        Assert.Equal(0, N(scan, "Grid rebuilds / enemy queries", 1));
        // The same enemies in the same order: the same battle, pick for pick.
        Assert.Equal(N(scan, Picks), N(grid, Picks));
        Assert.Equal(string.Join("\n", scan.Split('\n').Where(l => l.StartsWith("[Game]"))), string.Join("\n", grid.Split('\n').Where(l => l.StartsWith("[Game]"))));
        Assert.True(N(grid, "Soldier speed samples batched") > 0 && N(grid, "Arrow samples batched") > 0);
        Assert.Equal(0, N(grid, Jumps));
    }
}
