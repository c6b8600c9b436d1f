using System.IO;
using System.Linq;
using Xunit;

/// <summary>Ungodly Reignfall AI, run by the example host as it starts it (from Awake); settings
/// are written to its config file first, as a user would.</summary>
public class ReignfallAiTests
{
    const string Cfg = "com.jalvarix.ungodlyreignfallai.cfg";
    const string Tag = "[Info:Ungodly Reignfall AI] ";

    /// <summary>Runs the host with these settings and opens the window on the Status page at the end.</summary>
    static string Run(string settings, int frames = 7200, string torreNex = null)
    {
        var cfgs = torreNex == null ? new[] { Cfg, settings } : new[] { Cfg, settings, "com.jalvarix.torrenex.cfg", torreNex };
        return HostRun.Run(cfgs, "--frames", frames.ToString(), "--press", "F9@" + (frames - 2), "--gui", (frames - 1).ToString());
    }

    /// <summary>The first number shown on the Status page after the label.</summary>
    static int N(string log, string label)
    {
        var lines = log.Split('\n').Select(l => l.Trim()).ToList();
        int i = lines.LastIndexOf(label);
        Assert.True(i >= 0, "no status line " + label);
        return int.Parse(lines[i + 1].Split(' ', '/')[0]);
    }

    [Fact]
    public void AwakePatchesTheGameAndAuditsItself()
    {
        string log = HostRun.Run("--frames", "60");
        Assert.Contains(Tag + "Ungodly Reignfall AI 1.0.4 by JalvaRix (MelvaTec) loaded: 29 patches applied, 0 failed, 133 settings.", log);
        Assert.Contains("Self audit: 30 passed, 2 failed", log);
        Assert.Contains("[ok]   all 29 Harmony patches applied", log);
        Assert.Contains("[ok]   method Squad.InvaderAttackBuildingCallback", log);
        Assert.Contains("[FAIL] process is 64-bit", log);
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
}
