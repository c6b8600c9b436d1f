using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The three plug-ins in one host, talking through the shared table.</summary>
public class LinkTests
{
    /// <summary>A hungry town with small stores; each part's link at its largest effect, or off.
    /// The AI's window is open from frame 100 to 601, and again at the end on its Status page.</summary>
    static string Run(bool link, int bossEvery)
    {
        string on = "LinkEnable = " + link.ToString().ToLower() + "\nLinkMaxEffect = 0.5\n";
        return HostRun.Run(new[] {
            "com.jalvarix.ungodlylivingeconomy.cfg", "[02 - Simulation Timing]\nDayLengthSeconds = 20\n[06 - Population and Needs]\nFoodPerPopPerDay = 10\n"
                + "SatisfactionHalfLife = 5\n[09 - Storage and Spoilage]\nBaseCapacity = 40\nCapacityPerStorehouse = 0\nCapacityPerKeep = 0\n"
                + "[10 - Trade and Caravans]\nPolicy_food = Ignore\n[11 - Economic Events]\nEventChancePerCheck = 0\n[14 - Interface]\nHudOverlay = true\n[16 - Cross-Mod Link]\n" + on,
            "com.jalvarix.torrenex.cfg", HostRun.FirstWaveAt20s + "[05 - Boss Rules]\nBossEveryNWaves = " + bossEvery + "\n[11 - Adaptive Director]\nDirectorStrategy = Off\n[16 - Diagnostics]\nScreenOverlay = true\n[17 - Cross-Mod Link]\n" + on,
            "com.jalvarix.ungodlyreignfallai.cfg", "[13 - Cross-Mod Link]\n" + on },
            "--frames", "3602", "--press", "F9@100", "--gui", "200", "--gui", "600", "--press", "F9@601", "--gui", "1000",
            "--gui", "1150", "--gui", "2500", "--press", "F9@3600", "--gui", "3601");
    }

    static float Director(string log) { return float.Parse(Regex.Match(log, @"Wave 1 \[.*\] composed: .* director x([\d.]+)").Groups[1].Value); }
    static float Budget(string log) { return float.Parse(Regex.Match(log, @"Wave 1 \[.*\] composed: .* budget [\d.]+/([\d.]+)").Groups[1].Value); }
    static int Mood(string log, int frame) { return int.Parse(Regex.Match(HostRun.Gui(log, frame), @"ECONOMY\nPop \d+\n(\d+)%").Groups[1].Value); }
    static float[] Morale(string log) { return Regex.Matches(HostRun.Gui(log, 3601), @"Yours .* morale ([\d.]+)").Select(m => float.Parse(m.Groups[1].Value)).ToArray(); }

    [Fact]
    public void PartsSeeEachOtherAndTradeMoodMoraleBudgetAndPause()
    {
        string boss = Run(true, 1), off = Run(false, 1), plain = Run(true, 0);

        // Each part sees the others.
        Assert.Contains("[Info:Ungodly Living Economy] Cross-mod link: TorreNex detected.", boss);
        Assert.Contains("[Info:Ungodly Living Economy] Cross-mod link: Ungodly Reignfall AI detected.", boss);
        string status = HostRun.Gui(boss, 3601);
        Assert.Contains("TorreNex\npresent\nUngodly Living Economy\npresent\n", status);
        Assert.Matches(@"town satisfaction / starving\n0\.\d+ / True", status);
        Assert.Contains("wave director / boss wave\n1.00 / True", status);
        Assert.Contains("wave director / boss wave\n1.00 / False", HostRun.Gui(plain, 3601));

        // TorreNex's budget: the starving, unhappy town and its shaken army shrink the raid, with
        // its own director off.
        Assert.True(Director(boss) < 1f, "director x" + Director(boss));
        Assert.Equal(1f, Director(off));
        Assert.True(Budget(boss) < Budget(off), Budget(boss) + " vs " + Budget(off));

        // The town's mood: the same until the wave; then up while the enemy holds little of the
        // field, and down on a boss assault.
        foreach (var log in new[] { boss, off, plain }) Assert.Equal(79, Mood(log, 1150));
        Assert.True(Mood(plain, 2500) > Mood(off, 2500), Mood(plain, 2500) + " vs " + Mood(off, 2500));
        Assert.True(Mood(boss, 2500) < Mood(plain, 2500), Mood(boss, 2500) + " vs " + Mood(plain, 2500));

        // The AI's morale: the player's army takes the town's hunger to heart.
        Assert.True(Morale(boss).Max() < Morale(off).Min(), string.Join(",", Morale(boss)) + " vs " + string.Join(",", Morale(off)));

        // The AI's open window paused the game for all: TorreNex's countdown stood still.
        Assert.Contains("next wave in 18s", HostRun.Gui(boss, 200));
        Assert.Contains("next wave in 18s", HostRun.Gui(boss, 600));
        Assert.Contains("next wave in 13s", HostRun.Gui(boss, 1000));
    }
}
