/*
 * Hosts the mod as a BepInEx plugin and keeps the per-unit bookkeeping the AI reads and writes.
 * Awake sets up logging, configuration, the game clock bridge, the Harmony patches listed in
 * PatchTable, the engine and the GUI in a fixed order, and OnDestroy undoes that setup. Registry
 * holds one AgentState per character and one SquadState per squad, keyed by Unity instance id and
 * created on first request. MovementSampler pairs Mark, which records a position, with a later
 * Flush, which turns the distance moved since then into velocities on CharacterMovement.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// The plugin loads under the id, display name and version from the constants below, and only
    /// inside the named game process.
    /// </summary>
    [BepInPlugin(Plugin.Guid, Plugin.Title, Plugin.Version)]
    [BepInProcess("Reignfall.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "com.jalvarix.ungodlyreignfallai";
        public const string Title = "Ungodly Reignfall AI";
        public const string Version = "1.0.4";
        public const string Author = "JalvaRix (MelvaTec)";

        /// <summary>
        /// Set at the start of Awake, so it stays null until the plugin has woken.
        /// </summary>
        public static Plugin Instance;
        private Harmony _harmony;

        /// <summary>
        /// Log.Src is assigned first so every later step can log. All steps share one try block, so
        /// a throw from any of them skips the rest and is reported through Log.Ex. The Harmony
        /// instance must exist before ApplyPatches because Apply patches through it.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            Log.Src = Logger;
            try
            {
                FieldAccess.ProbeOnce();
                C.Build(Config);
                Cfg.Save();
                GameClock.Install();
                _harmony = new Harmony(Guid);
                ApplyPatches();
                Engine.Start();
                Gui.Init();
                Log.Info(Title + " " + Version + " by " + Author + " loaded: " + PatchesApplied.Count +
                         " patches applied, " + PatchesFailed.Count + " failed, " + Cfg.All.Count + " settings.");
                // Verify.Run inspects the patch lists, the game clock and the engine, so it only
                // gives a meaningful result after the steps above.
                if (C.SelfAuditOnStart.Value)
                {
                    Verify.Run();
                }
            }
            catch (Exception e)
            {
                Log.Ex("Plugin.Awake", e);
            }
        }

        /// <summary>
        /// Exceptions from Gui.Tick are logged here instead of escaping the Unity message method.
        /// </summary>
        private void Update()
        {
            try
            {
                Gui.Tick();
            }
            catch (Exception e)
            {
                Log.Ex("Plugin.Update", e);
            }
        }

        private void OnGUI()
        {
            try
            {
                Gui.Draw();
            }
            catch (Exception e)
            {
                Log.Ex("Plugin.OnGUI", e);
            }
        }

        /// <summary>
        /// _harmony is null-checked because Awake can throw before creating it. A throw in an
        /// earlier step here skips the later ones, including the save and the unpatch.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                Engine.Stop();
                Link.ReleasePause();
                Cfg.Save();
                if (_harmony != null)
                {
                    _harmony.UnpatchSelf();
                }
            }
            catch (Exception e)
            {
                Log.Ex("Plugin.OnDestroy", e);
            }
        }

        /// <summary>
        /// Apply adds one entry per PatchTable entry to one list or the other. The load message and
        /// Verify compare these counts with PatchTable.All.Length.
        /// </summary>
        public static readonly List<string> PatchesApplied = new List<string>();
        public static readonly List<string> PatchesFailed = new List<string>();

        /// <summary>
        /// Entries are applied in table order. Each one has its own try block inside Apply, so one
        /// failed patch does not stop the rest.
        /// </summary>
        private void ApplyPatches()
        {
            for (int i = 0; i < PatchTable.All.Length; i++)
            {
                Apply(PatchTable.All[i]);
            }
        }

        private void Apply(PatchSpec p)
        {
            try
            {
                // DeclaredMethod matches only methods declared on p.Type itself, and p.Args
                // selects the overload. A null result becomes an exception, so it lands in
                // PatchesFailed with a message like any other failure.
                MethodInfo mi = AccessTools.DeclaredMethod(p.Type, p.Method, p.Args);
                if (mi == null)
                {
                    throw new MissingMethodException(p.Type.Name, p.Method);
                }
                // Prefix, postfix and finalizer are each optional. Each name that is given is
                // resolved as a method of the Patches class.
                _harmony.Patch(mi,
                    prefix: p.Prefix == null ? null : new HarmonyMethod(typeof(Patches), p.Prefix),
                    postfix: p.Postfix == null ? null : new HarmonyMethod(typeof(Patches), p.Postfix),
                    finalizer: p.Finalizer == null ? null : new HarmonyMethod(typeof(Patches), p.Finalizer));
                PatchesApplied.Add(p.Id);
            }
            catch (Exception e)
            {
                // The failed entry keeps the exception message next to the id, and Verify prints
                // it as is.
                PatchesFailed.Add(p.Id + " (" + e.Message + ")");
                Log.Error("Patch failed: " + p.Id + " -> " + e.Message);
            }
        }
    }

    /// <summary>
    /// Per-soldier navigation state.
    /// </summary>
    public sealed class AgentState
    {
        public int Id;
        public Character Ch;
        public bool Started;
        public Vector3 Goal;
        public bool HasGoal;
        public float GoalSince;
        public float ProgressAt;
        public float BestDist = float.MaxValue;
        public int FailCount;
        public int UnstuckCount;
        public bool Unsticking;
        public Vector3 UnstuckPoint;
        public int UnstuckSide = 1;
        public float UnstuckUntil;
        public bool Exhausted;
        public float ExhaustedAt;
        /// <summary>
        /// This list is reused across goals: ClearGoal empties it rather than replacing it, and
        /// RouteIdx indexes into it.
        /// </summary>
        public readonly List<Vector3> Route = new List<Vector3>();
        public int RouteIdx;
        public bool RouteActive;
        public Vector3 RouteGoal;
        public PlanRequest RouteReq;
        public bool Held;
        public bool Regrouping;
        public bool RoadCost;
        public Vector3 LastPos;
        public bool HasLastPos;
        public float LastSeen;
        public bool LastMoveOk = true;

        /// <summary>
        /// Resets the goal flag and the progress, unstuck, exhaustion and route tracking. Goal,
        /// GoalSince, ProgressAt, UnstuckPoint, UnstuckSide, UnstuckUntil, ExhaustedAt, RouteGoal
        /// and the position and hold fields keep their values.
        /// </summary>
        public void ClearGoal()
        {
            HasGoal = false;
            FailCount = 0;
            UnstuckCount = 0;
            Unsticking = false;
            Exhausted = false;
            BestDist = float.MaxValue;
            RouteActive = false;
            Route.Clear();
            RouteIdx = 0;
            RouteReq = null;
        }
    }

    /// <summary>
    /// Per-squad command state.
    /// </summary>
    public sealed class SquadState
    {
        public int Id;
        public Squad Sq;
        public SquadIntent Intent;
        public float NextThink;
        public float RegroupStart;
        public Vector3 IntentPoint;
        public float Morale = 1f;
        /// <summary>
        /// -1 is also the id DecisionMaker.Evaluate returns when no decision wins.
        /// </summary>
        public int DecisionId = -1;
        public string LastWhy = string.Empty;
        public float PlanAt = -999f;
        /// <summary>
        /// Starts at -1, so it does not equal Registry.WorldVersion's starting value of 0.
        /// </summary>
        public int PlanVersion = -1;
        public bool Broken;
        public float BrokenAt;
        public float CanBreakAfter;
        public Character LastLeader;
        public float LeaderLostAt = -999f;
        public float Shock;
        public Vector3 Post;
        public bool HasPost;
        public Building GuardBuilding;
        public float StragglerFraction;
        public Building PlanBuilding;
        public WorldMapTile PlanTile;
        public PlanRequest BreachReq;
        public float LastSeen;
        public int LastTroops = -1;
    }

    /// <summary>
    /// Registry of per-soldier and per-squad state, keyed by instance id.
    /// </summary>
    public static class Registry
    {
        public static int WorldVersion;

        public static int AgentCount
        {
            get { return _agents.Count; }
        }

        public static int SquadCount
        {
            get { return _squads.Count; }
        }

        public static Dictionary<int, SquadState>.ValueCollection Squads
        {
            get { return _squads.Values; }
        }

        public static Dictionary<int, AgentState>.ValueCollection Agents
        {
            get { return _agents.Values; }
        }

        /// <summary>
        /// Get-or-create: the first call for a character adds a new state holding its id and
        /// reference, and later calls return that same object. Unlike AgentOrNull, it has no null
        /// guard.
        /// </summary>
        public static AgentState Agent(Character c)
        {
            int id = c.GetInstanceID();
            AgentState a;
            if (!_agents.TryGetValue(id, out a))
            {
                a = new AgentState { Id = id, Ch = c };
                _agents[id] = a;
            }
            return a;
        }

        public static AgentState AgentOrNull(Character c)
        {
            // The cast to object skips Unity's overloaded ==, so only a true null reference
            // returns early. A destroyed character that is still referenced is looked up by its
            // id.
            if ((object)c == null)
            {
                return null;
            }
            AgentState a;
            return _agents.TryGetValue(c.GetInstanceID(), out a) ? a : null;
        }

        public static SquadState Squad(Squad q)
        {
            int id = q.GetInstanceID();
            SquadState s;
            if (!_squads.TryGetValue(id, out s))
            {
                s = new SquadState { Id = id, Sq = q };
                _squads[id] = s;
            }
            return s;
        }

        public static SquadState SquadOrNull(Squad q)
        {
            if ((object)q == null)
            {
                return null;
            }
            SquadState s;
            return _squads.TryGetValue(q.GetInstanceID(), out s) ? s : null;
        }

        public static void BumpWorld()
        {
            WorldVersion++;
            PathService.InvalidateCache();
        }

        /// <summary>
        /// Unity's overloaded == is used here, so states whose character or squad has been
        /// destroyed are also dropped. Keys are gathered into _dead first because removing from a
        /// Dictionary while enumerating it throws.
        /// </summary>
        public static void Sweep()
        {
            _dead.Clear();
            foreach (KeyValuePair<int, AgentState> kv in _agents)
            {
                if (kv.Value.Ch == null)
                {
                    _dead.Add(kv.Key);
                }
            }
            for (int i = 0; i < _dead.Count; i++)
            {
                _agents.Remove(_dead[i]);
            }
            _dead.Clear();
            foreach (KeyValuePair<int, SquadState> kv in _squads)
            {
                if (kv.Value.Sq == null)
                {
                    _dead.Add(kv.Key);
                }
            }
            for (int i = 0; i < _dead.Count; i++)
            {
                _squads.Remove(_dead[i]);
            }
        }

        public static void Clear()
        {
            _agents.Clear();
            _squads.Clear();
        }

        private static readonly Dictionary<int, AgentState> _agents = new Dictionary<int, AgentState>(1024);
        private static readonly Dictionary<int, SquadState> _squads = new Dictionary<int, SquadState>(128);
        private static readonly List<int> _dead = new List<int>(64);
    }

    /// <summary>
    /// Derives CharacterMovement.curMovementVelocity and curInverseMovementVelocity from position
    /// deltas. Only writes while time actually advances.
    /// </summary>
    public static class MovementSampler
    {
        private struct Slot
        {
            public CharacterMovement M;
            public Transform T;
            public Vector3 Prev;
            public bool Pending;
        }

        /// <summary>
        /// The first _count entries are live slots. _index maps a component's instance id to its
        /// slot.
        /// </summary>
        private static Slot[] _slots = new Slot[256];
        private static readonly Dictionary<int, int> _index = new Dictionary<int, int>(512);
        private static int _count;

        public static int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// A component's first Mark takes the next slot and doubles the array when it is full, so
        /// 256 slots become 512. Every Mark overwrites Prev and sets Pending, so only the latest
        /// Mark before a Flush counts.
        /// </summary>
        public static void Mark(CharacterMovement m, Transform t)
        {
            int id = m.GetInstanceID();
            int idx;
            if (!_index.TryGetValue(id, out idx))
            {
                if (_count == _slots.Length)
                {
                    Array.Resize(ref _slots, _slots.Length * 2);
                }
                idx = _count++;
                _index[id] = idx;
                _slots[idx].M = m;
                _slots[idx].T = t;
            }
            _slots[idx].Prev = t.position;
            _slots[idx].Pending = true;
        }

        public static void Flush()
        {
            TimeManager tm = TimeManager.instance;
            // Time counts as live only while TimeManager exists and has a positive time scale.
            // Otherwise pending samples are used up without writing anything.
            bool live = tm != null && tm.timeScale > 0f;
            float dt = TimeManager.deltaTime;
            for (int i = 0; i < _count; i++)
            {
                if (_slots[i].M == null)
                {
                    // RemoveAt moves the last slot into i, so i steps back to examine the moved
                    // slot.
                    RemoveAt(i);
                    i--;
                    continue;
                }
                if (!_slots[i].Pending)
                {
                    continue;
                }
                _slots[i].Pending = false;
                CharacterMovement m = _slots[i].M;
                if (!m.isActiveAndEnabled)
                {
                    continue;
                }
                if (!live)
                {
                    continue;
                }
                Vector3 now = _slots[i].T.position;
                Vector3 prev = _slots[i].Prev;
                // curMovementVelocity is the reverse displacement per second and
                // curInverseMovementVelocity is the forward one. Moving from (0,0,0) to (1,0,0)
                // with dt 0.5 gives (-2,0,0) and (2,0,0).
                m.curMovementVelocity = (prev - now) / dt;
                m.curInverseMovementVelocity = (now - prev) / dt;
                Telemetry.MovementSamples++;
            }
        }

        /// <summary>
        /// Swap-remove: the last slot fills the gap and its index entry is updated. The removed
        /// component can no longer give its id, so its key stays in _index. Once the keys exceed
        /// twice the live count plus 64 (85 keys for 10 slots), the index is rebuilt from the
        /// slots.
        /// </summary>
        private static void RemoveAt(int i)
        {
            int last = --_count;
            if (i != last)
            {
                _slots[i] = _slots[last];
                if (_slots[i].M != null)
                {
                    _index[_slots[i].M.GetInstanceID()] = i;
                }
            }
            _slots[last] = default(Slot);
            if (_index.Count > _count * 2 + 64)
            {
                Reindex();
            }
        }

        private static void Reindex()
        {
            _index.Clear();
            for (int i = 0; i < _count; i++)
            {
                if (_slots[i].M != null)
                {
                    _index[_slots[i].M.GetInstanceID()] = i;
                }
            }
        }

        public static void Clear()
        {
            _count = 0;
            _index.Clear();
        }
    }
}
