using Xunit;

/// <summary>Ungodly Living Economy, through the plug-in as the example host starts it.</summary>
public class EconomyTests
{
    const string Src = "[Info:Ungodly Living Economy] ";

    [Fact]
    public void AwakeStartsTheEngineAttachesTheSpeedTranspilerAndAudits()
    {
        string log = HostRun.Run("--frames", "600");
        Assert.Contains(Src + "Economy engine started: 8 coroutines on segment ManualTimeframe.", log);
        Assert.Contains(Src + "Production speed transpiler attached to 23/23 methods", log);
        Assert.Contains("UNGODLY LIVING ECONOMY — SELF AUDIT", log);
        Assert.Contains("[targets] 8/8 required methods resolved.", log);
        Assert.Contains("[engine] running, 8 coroutine handle(s), segment ManualTimeframe.", log);
        Assert.Contains(Src + "Economy initialised for a new game.", log);
    }
}
