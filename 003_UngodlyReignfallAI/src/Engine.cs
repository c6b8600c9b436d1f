/*
 * Runs the AI as a set of MEC coroutines that share one tag: a director that collects squads whose
 * next decision is due and thinks them a slice per frame under a count and time budget, two pumps
 * that drain the planner queue and the ranged scheduler, an end-of-frame loop for the samplers and
 * sentinel, and a realtime keeper. The keeper watches building state, sweeps the registry,
 * publishes link values and calls Start again when the configured work segment changes. Start must
 * run before anything ticks, and Stop kills every routine by tag.
 */
using System.Collections.Generic;
using System.Diagnostics;
using MEC;
using UnityEngine;

namespace UngodlyReignfallAI
{
    public static class Engine
    {
        /// <summary>
        /// Every coroutine Start launches carries this tag, so Stop can kill them all with one
        /// call.
        /// </summary>
        public const string Tag = "UngodlyReignfallAI";

        /// <summary>
        /// Segment the work routines were started on; Keeper compares it with GameClock.WorkSegment
        /// to detect a settings change.
        /// </summary>
        private static Segment _segment;
        private static bool _running;
        /// <summary>
        /// Last building signature computed by Keeper; it starts at zero, so the first nonzero
        /// signature bumps the registry world once.
        /// </summary>
        private static int _worldSig;
        /// <summary>
        /// Realtime at which the next registry sweep is due; zero at load, so the first Keeper pass
        /// sweeps.
        /// </summary>
        private static float _nextSweep;

        // Post-EndOfFrame subsystems (movement sampler, projectiles, sentinel) are
        // independent features: one that keeps throwing is switched off
        // individually rather than degrading the rest of the mod with it.
        private const int MaxStepFailures = 20;
        /// <summary>
        /// Consecutive-failure counters, one per subsystem; a success resets the counter to zero,
        /// and once it reaches the limit Step returns early and it stays there.
        /// </summary>
        private static int _failMovement, _failProjectiles, _failSentinel;

        public static bool Running { get { return _running; } }

        /// <summary>
        /// Checks run in priority order, so a stopped engine reports NOT RUNNING even while paused
        /// or with no battle.
        /// </summary>
        public static string StateWord
        {
            get
            {
                if (!_running) return "NOT RUNNING";
                if (!C.On) return "OFF (master switch)";
                if (GameClock.GamePaused) return "PAUSED";
                var em = EntityManager.instance;
                if (em == null || em.allSquads == null) return "NO BATTLE";
                return "ACTIVE";
            }
        }

        /// <summary>
        /// With the movement and projectile counters at the limit and 3 logged errors, this gives
        /// "soldier sampler off; arrow sampler off;    errors 3 (see log)"; TrimEnd drops the
        /// trailing space left by the last "; ".
        /// </summary>
        public static string Health
        {
            get
            {
                string h = string.Empty;
                if (_failMovement >= MaxStepFailures) h += "soldier sampler off; ";
                if (_failProjectiles >= MaxStepFailures) h += "arrow sampler off; ";
                if (_failSentinel >= MaxStepFailures) h += "sentinel off; ";
                if (ProjectileSampler.Initialised && !ProjectileSampler.Ready) h += "arrow batching off; ";
                if (h.Length == 0) h = "all subsystems running";
                if (Telemetry.Exceptions > 0) h += "   errors " + Telemetry.Exceptions + " (see log)";
                return h.TrimEnd();
            }
        }

        /// <summary>
        /// Stops first if running, so routines are never doubled. Keeper runs on RealtimeUpdate, so
        /// it ticks on real time whichever segment the work routines use.
        /// </summary>
        public static void Start()
        {
            if (_running) Stop();
            // Captured before the routines start, so Keeper's later comparison is against the
            // segment actually in use.
            _segment = GameClock.WorkSegment;
            Timing.RunCoroutine(Director(), _segment, Tag);
            Timing.RunCoroutine(PlannerPump(), _segment, Tag);
            Timing.RunCoroutine(RangedPump(), _segment, Tag);
            Timing.RunCoroutine(EndOfFrame(), Segment.EndOfFrame, Tag);
            Timing.RunCoroutine(Keeper(), Segment.RealtimeUpdate, Tag);
            _running = true;
            Log.Info("MEC Pro routines started on segment " + _segment + ".");
        }

        public static void Stop()
        {
            Timing.KillCoroutines(Tag);
            // Routines tagged NoTeleport.Tag are killed here too, even though Start does not
            // launch them.
            Timing.KillCoroutines(NoTeleport.Tag);
            _running = false;
        }

        private static readonly Stopwatch _sw = new Stopwatch();
        /// <summary>
        /// Scratch state used only by Director, reused each pass instead of allocated.
        /// </summary>
        private static readonly List<Squad> _batch = new List<Squad>(128);

        /// <summary>
        /// Delegates are made once, so EndOfFrame does not build a new delegate from the method
        /// group every frame.
        /// </summary>
        private static readonly System.Action FlushMovement = MovementSampler.Flush;
        private static readonly System.Action FlushProjectiles = ProjectileSampler.Flush;
        private static readonly System.Action TickSentinel = Sentinel.Tick;

        /// <summary>
        /// Example: 50 squads are due and SquadsPerFrame is 20 with the time budget never hit. The
        /// squads are thought 20, 20 and 10 per frame, then the routine waits 0.1 s before
        /// collecting again.
        /// </summary>
        private static IEnumerator<float> Director()
        {
            while (true)
            {
                // Stays 0.25 s when idle or when collection throws; only a completed collection
                // pass lowers it.
                float wait = 0.25f;
                try
                {
                    var em = EntityManager.instance;
                    if (C.On && em != null && em.allSquads != null && !GameClock.GamePaused)
                    {
                        _batch.Clear();
                        float now = GameClock.Now;
                        for (int i = 0; i < em.allSquads.Count; i++)
                        {
                            var sq = em.allSquads[i];
                            if (sq == null) continue;
                            var st = Registry.Squad(sq);
                            // Every non-null squad is stamped, whether or not it is due this pass.
                            st.LastSeen = now;
                            // NextThink doubles as the stagger. It is initialised to
                            // zero, so the first pass after a battle loads is a full
                            // decision on every squad with no separate startup burst.
                            if (now >= st.NextThink) _batch.Add(sq);
                        }
                        // The count includes null entries in the list.
                        Telemetry.SquadsManaged = em.allSquads.Count;
                        wait = 0.1f;
                    }
                    else
                    {
                        // Cleared so squads from an earlier pass are not thought while idle.
                        _batch.Clear();
                    }
                }
                catch (System.Exception ex) { Log.Ex("Engine.Director.collect", ex); _batch.Clear(); }

                // Index into the batch that persists across the yields below.
                int done = 0;
                while (done < _batch.Count)
                {
                    _sw.Reset();
                    _sw.Start();
                    int thisFrame = 0;
                    // Read once per frame slice, so a config change applies partway through a
                    // batch.
                    float interval = C.DecisionInterval.Value;
                    // The budget is checked before each squad, so one slow Think can overrun
                    // ThinkBudgetMs.
                    while (done < _batch.Count
                           && thisFrame < C.SquadsPerFrame.Value
                           && _sw.Elapsed.TotalMilliseconds < C.ThinkBudgetMs.Value)
                    {
                        var sq = _batch[done++];
                        // Null entries still use up a slot in this frame's quota.
                        thisFrame++;
                        if (sq == null) continue;
                        try
                        {
                            var st = Registry.Squad(sq);
                            float now = GameClock.Now;
                            // Elapsed since the previous decision, clamped.
                            float dt = st.NextThink > 0f ? Mathf.Clamp(now - (st.NextThink - interval), 0f, 5f) : interval;
                            SquadBrain.Think(sq, st, dt);
                            // The random 0.9 to 1.1 factor spreads squads apart, so they do not
                            // all come due on the same pass; with interval 1 the next decision
                            // lands 0.9 to 1.1 s later.
                            st.NextThink = now + interval * Random.Range(0.9f, 1.1f);
                        }
                        catch (System.Exception ex) { Log.Ex("Engine.Director.think", ex); }
                    }
                    _sw.Stop();
                    // Holds the time of the most recent frame slice only, not the whole batch.
                    Telemetry.ThinkMsLastTick = (float)_sw.Elapsed.TotalMilliseconds;
                    Telemetry.ThinkAt = Time.realtimeSinceStartup;
                    yield return Timing.WaitForOneFrame;
                }

                _batch.Clear();
                yield return Timing.WaitForSeconds(wait);
            }
        }

        /// <summary>
        /// Steps the planner every frame while its queue has work and polls every 0.1 s when it is
        /// empty. An exception clears the whole queue and drops every pending request.
        /// </summary>
        private static IEnumerator<float> PlannerPump()
        {
            while (true)
            {
                int q = 0;
                try
                {
                    q = Planning.Main.QueueLength;
                    Telemetry.PlannerQueue = q;
                    // Step is bounded by both the per-frame and the max-node limits; its return
                    // value is recorded as the nodes expanded this frame.
                    Telemetry.PlannerNodesLastFrame = q > 0
                        ? Planning.Main.Step(C.PlannerNodesPerFrame.Value, C.PlannerMaxNodes.Value) : 0;
                }
                catch (System.Exception ex) { Log.Ex("Engine.PlannerPump", ex); Planning.Main.Clear(); }
                if (q > 0) yield return Timing.WaitForOneFrame;
                else yield return Timing.WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Checks every frame and flushes only when requests are pending.
        /// </summary>
        private static IEnumerator<float> RangedPump()
        {
            while (true)
            {
                try { if (RangedScheduler.Pending > 0) RangedScheduler.Flush(); }
                catch (System.Exception ex) { Log.Ex("Engine.RangedPump", ex); }
                yield return Timing.WaitForOneFrame;
            }
        }

        /// <summary>
        /// Example: 19 failures followed by one success resets the counter to 0, so only an
        /// unbroken run of 20 failures switches a step off. The warning is logged once, on the
        /// failure that reaches the limit.
        /// </summary>
        private static void Step(string name, System.Action step, ref int failures)
        {
            if (failures >= MaxStepFailures) return;
            try { step(); failures = 0; }
            catch (System.Exception ex)
            {
                failures++;
                Log.Ex("Engine.EndOfFrame/" + name, ex);
                if (failures >= MaxStepFailures)
                    Log.Warn("Engine: '" + name + "' switched off after " + MaxStepFailures +
                             " consecutive failures. The game's own behaviour applies there; everything else keeps running.");
            }
        }

        /// <summary>
        /// The three steps are isolated, so a throwing step does not stop the ones after it in the
        /// same frame.
        /// </summary>
        private static IEnumerator<float> EndOfFrame()
        {
            while (true)
            {
                Step("movement sampler", FlushMovement, ref _failMovement);
                Step("projectile sampler", FlushProjectiles, ref _failProjectiles);
                Step("teleport sentinel", TickSentinel, ref _failSentinel);
                yield return Timing.WaitForOneFrame;
            }
        }

        /// <summary>
        /// Runs every 0.5 s of real time; an exception in one pass is logged and the next pass
        /// still runs.
        /// </summary>
        private static IEnumerator<float> Keeper()
        {
            while (true)
            {
                try
                {
                    var em = EntityManager.instance;
                    if (em != null && em.allBuildings != null)
                    {
                        // The seed includes the count, null entries too, and each building folds
                        // in with a factor of 31 and weights for its flags. Example: one building,
                        // placed, not destroyed, not ready: 7919*31 + 1 + 5 = 245495.
                        int sig = em.allBuildings.Count * 7919;
                        for (int i = 0; i < em.allBuildings.Count; i++)
                        {
                            var b = em.allBuildings[i];
                            if (b == null) continue;
                            sig = unchecked(sig * 31 + (b.status.isDestroyed ? 3 : 1) + (b.status.placed ? 5 : 0) + (b.status.craftingReady ? 11 : 0));
                        }
                        if (sig != _worldSig) { _worldSig = sig; Registry.BumpWorld(); }
                    }

                    float realNow = Time.realtimeSinceStartup;
                    if (realNow >= _nextSweep)
                    {
                        // Scheduled before sweeping, so a Sweep that throws still waits the full
                        // interval before the next try.
                        _nextSweep = realNow + C.RegistrySweepSeconds.Value;
                        Registry.Sweep();
                    }
                    if (C.LinkEnable.Value || C.LinkPublish.Value) Link.Beat();
                    // em may be null here; Publish returns early in that case.
                    if (C.LinkPublish.Value && C.On) Publish(em);
                    GameClock.ApplyLiveSettings();
                    if (GameClock.WorkSegment != _segment)
                    {
                        Log.Info("Coroutine clock changed to " + GameClock.WorkSegment + "; restarting AI routines.");
                        // Start stops and relaunches every routine on the new segment and records
                        // it in _segment.
                        Start();
                        // Start() kills this routine as well; leave the loop here.
                        break;
                    }
                }
                catch (System.Exception ex) { Log.Ex("Engine.Keeper", ex); }
                yield return Timing.WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Writes the published ai.* block.
        /// </summary>
        private static void Publish(EntityManager em)
        {
            // Invader squads count as attackers and every other team as defenders. Squads without a
            // leader are skipped.
            if (em == null || em.allSquads == null) return;
            float defM = 0f, atkM = 0f, defS = 0f, atkS = 0f;
            int defN = 0, atkN = 0;
            float nearest = 9999f;
            // With no town manager or keep, the front distance is never updated.
            var keep = TownManager.instance != null ? TownManager.instance.keep : null;
            for (int i = 0; i < em.allSquads.Count; i++)
            {
                var sq = em.allSquads[i];
                if (sq == null || sq.leader == null) continue;
                var st = Registry.SquadOrNull(sq);
                // A squad with no registry state counts as full morale, 1.
                float m = st != null ? st.Morale : 1f;
                // Negative health is clamped so it cannot lower a side's strength.
                float hp = Mathf.Max(0f, sq.stats.health);
                if (sq.team == Team.Enemy)
                {
                    atkM += m; atkN++; atkS += hp;
                    if (keep != null) nearest = Mathf.Min(nearest, MathX.FlatDist(sq.leader.myTransform.position, keep.centerPosition));
                }
                else
                {
                    defM += m; defN++; defS += hp;
                }
            }
            // A side with no squads reports morale 1 rather than dividing by zero.
            Link.Put("ai.defenderMorale", defN > 0 ? defM / defN : 1f);
            Link.Put("ai.attackerMorale", atkN > 0 ? atkM / atkN : 1f);
            Link.Put("ai.defenderStrength", defS);
            Link.Put("ai.attackerStrength", atkS);
            // The attackers' share of total strength; 300 attacker health against 100 defender
            // health gives 0.75, and 0 when both sides are 0.
            Link.Put("ai.pressure", atkS + defS > 0f ? atkS / (atkS + defS) : 0f);
            // Stays 9999 when there is no keep or no invader squad.
            Link.Put("ai.frontDistance", nearest);
            Link.Put("ai.routs", Telemetry.Routs);
            Link.Put("ai.version", Plugin.Version);
        }
    }
}
