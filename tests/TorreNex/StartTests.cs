/*
 * Runs the example host for 20000 frames with an early first wave, checks the startup counts (153
 * settings in 17 sections, 14 patched methods) and then one full wave from composition to the next
 * countdown.
 */
using Xunit;

public class TorreNexStartTests
{
    [Fact]
    public void AwakeRegistersSettingsPatchesTheGameAndRunsAWave()
    {
        string log = HostRun.Run(new[] { "com.jalvarix.torrenex.cfg", HostRun.FirstWaveAt20s }, "--frames", "20000");
        Assert.Contains("[Info:TorreNex] Registered 153 settings across 17 sections.", log);
        Assert.Contains("[Info:TorreNex] Harmony patches applied (14 method(s)).", log);
        Assert.Contains("game-clock bridge installed", log);
        Assert.Contains("Wave 1 [Medium] composed:", log);
        Assert.Contains("Wave 1 deployed:", log);
        Assert.Contains("[Game] Wave 1 repelled.", log);
        Assert.Contains("[Info:TorreNex] Wave 2 incoming in", log);
    }
}
