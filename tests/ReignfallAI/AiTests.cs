using Xunit;

/// <summary>Ungodly Reignfall AI, run by the example host as it starts it (from Awake).</summary>
public class ReignfallAiTests
{
    const string Cfg = "com.jalvarix.ungodlyreignfallai.cfg";
    const string Tag = "[Info:Ungodly Reignfall AI] ";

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
}
