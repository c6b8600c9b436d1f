// The example host: does BepInEx's part (finds each [BepInPlugin] class in the plug-in assemblies,
// adds it as a component of its own GameObject, fills Chainloader.PluginInfos) and the game's part
// (builds a small world, runs frames at 60 per second of game time, ends the game). Its working
// folder holds BepInEx/config/*.cfg.
//   --frames N             frames to run (default 7200, two minutes of game time)
//   --press KEY@FRAME      presses a key (a Unity KeyCode name) in that frame
//   --click "TEXT"@FRAME   clicks the GUI button, toggle or grid cell showing TEXT in that frame
//   --set "LABEL=VALUE"@FRAME  sets the slider, toggle or text field drawn after LABEL in that frame
//   --gui FRAME            prints all text that OnGUI drew in that frame
//   --seed N               seeds the random numbers (default 1)
//   --load                 starts the world from the game an earlier run saved here
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

public sealed class Host
{
    public const float FrameSeconds = 1f / 60f;
    public int Frames = 7200, Seed = 1, Frame;
    public readonly List<(int frame, Action act)> Actions = new List<(int, Action)>();
    public readonly HashSet<int> GuiFrames = new HashSet<int>();
    public World World;

    public static int Main(string[] args)
    {
        try { new Host(args).Run(); return 0; }
        catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 2; }
    }

    public Host(params string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i];
            string v = i + 1 < args.Length ? args[i + 1] : null;
            switch (a)
            {
                case "--frames": Frames = int.Parse(v); i++; break;
                case "--seed": Seed = int.Parse(v); i++; break;
                case "--load": World.LoadSave = true; break;
                case "--gui": GuiFrames.Add(int.Parse(v)); i++; break;
                case "--press": { var (t, f) = At(v); var key = (KeyCode)Enum.Parse(typeof(KeyCode), t, true); Actions.Add((f, () => Input.pressed.Add(key))); i++; break; }
                case "--click": { var (t, f) = At(v); Actions.Add((f, () => GUI.Click(t))); i++; break; }
                case "--set": { var (t, f) = At(v); int eq = t.IndexOf('='); Actions.Add((f, () => GUI.Set(t.Substring(0, eq), t.Substring(eq + 1)))); i++; break; }
                default: throw new ArgumentException("Unknown option " + a);
            }
        }
    }

    static (string, int) At(string v)
    {
        int at = v == null ? -1 : v.LastIndexOf('@');
        if (at < 0) throw new ArgumentException("Expected VALUE@FRAME, got " + v);
        return (v.Substring(0, at), int.Parse(v.Substring(at + 1)));
    }

    public void Run()
    {
        Start();
        Step(Frames);
        Stop();
    }

    /// <summary>Loads the plug-ins, as BepInEx does before the game's scene, then builds the world.</summary>
    public void Start()
    {
        UnityEngine.Random.InitState(Seed);
        Directory.CreateDirectory(Paths.ConfigPath);
        Chainloader.PluginInfos.Clear();
        foreach (var type in PluginTypes())
        {
            var meta = type.GetCustomAttribute<BepInPlugin>();
            var go = new GameObject(meta.Name);
            var plugin = (BaseUnityPlugin)go.AddComponent(type);
            Chainloader.PluginInfos[meta.GUID] = plugin.Info;
        }
        World = World.Build();
    }

    static IEnumerable<Type> PluginTypes()
    {
        var list = new List<Type>();
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
        {
            Assembly asm;
            try { asm = Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (Exception) { continue; }
            if (!asm.GetReferencedAssemblies().Any(n => n.Name == "BepInEx")) continue;
            list.AddRange(asm.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null));
        }
        return list;
    }

    public void Step(int frames)
    {
        for (int n = 0; n < frames; n++)
        {
            Frame++;
            foreach (var a in Actions) if (a.frame == Frame) a.act();
            PlayerLoop.Frame(FrameSeconds);
            if (GuiFrames.Contains(Frame))
            {
                Console.WriteLine("---- GUI, frame " + Frame + " ----");
                foreach (var line in GUI.Shown) Console.WriteLine(line);
                Console.WriteLine("---- end of GUI ----");
            }
        }
    }

    /// <summary>Ends the game, then destroys every object, the plug-ins with them.</summary>
    public void Stop()
    {
        World.EndGame();
        PlayerLoop.Quit();
    }
}
