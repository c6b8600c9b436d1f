using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Each test runs the host as its own process; one at a time, so none is slowed by another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the example host as its own process in a fresh working folder, as the README's
/// start command does, and gives back what it printed.</summary>
public static class HostRun
{
    static string HostDll
    {
        get
        {
            // tests/bin/<Configuration>/net10.0 -> stubs/Host/bin/<Configuration>/net10.0
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            string root = bin.Parent.Parent.Parent.Parent.FullName;
            return Path.Combine(root, "stubs", "Host", "bin", bin.Parent.Name, bin.Name, "Host.dll");
        }
    }

    /// <summary>Writes each (file, text) into BepInEx/config first, so a user's settings are in place.</summary>
    public static string Run(string[] configs, params string[] args)
    {
        string dir = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        for (int i = 0; configs != null && i + 1 < configs.Length; i += 2)
            File.WriteAllText(Path.Combine(dir, "BepInEx", "config", configs[i]), configs[i + 1]);
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(HostDll);
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        LastDir = dir;
        Assert.True(p.ExitCode == 0, "host exited " + p.ExitCode + ": " + err.Result);
        return output + err.Result;
    }

    public static string Run(params string[] args) { return Run(null, args); }

    /// <summary>TorreNex's pacing for a new game whose first wave comes at 20 s (200 s x 0.1), not
    /// after its default 900 s; the later countdowns take 200 s.</summary>
    public const string FirstWaveAt20s = "[02 - Wave Pacing]\nWaveDelaySeconds = 200\nBossWaveDelaySeconds = 200\nMinimumWaveDelay = 20\nFirstWaveDelayMultiplier = 0.1\n";

    /// <summary>The working folder of this thread's last run (its BepInEx/config holds the saved
    /// settings); per thread, as test classes run in parallel.</summary>
    [ThreadStatic] public static string LastDir;

    /// <summary>The text one --gui frame printed.</summary>
    public static string Gui(string output, int frame)
    {
        string head = "---- GUI, frame " + frame + " ----";
        int a = output.IndexOf(head, StringComparison.Ordinal);
        Assert.True(a >= 0, "no GUI printed for frame " + frame);
        int b = output.IndexOf("---- end of GUI ----", a, StringComparison.Ordinal);
        return output.Substring(a + head.Length, b - a - head.Length);
    }
}
