/*
 * Runs the economy as eight independent coroutines: seven work loops on the configured work
 * segment and one world-lifecycle observer on the real-time segment. Start launches them all under
 * one tag, Stop kills them by that tag, and Restart does both while keeping the in-game and
 * attacking flags. The timed loops measure elapsed segment time themselves and hand that to their
 * tick method, so each step scales by the time that actually passed rather than by the requested
 * interval. Calls into the game or the simulation are each wrapped in try/catch, so a failing loop
 * logs and carries on without stalling the others. The lifecycle observer resets or loads
 * per-world state on entry and saves on exit.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// The MEC scheduler.
    ///
    /// Each loop is one coroutine on the work segment, so with the default manual timeframe every interval
    /// below is IN-GAME seconds and a paused game runs none of them.
    ///
    /// One coroutine per concern rather than one coroutine that branches: an exception in trading can
    /// never stall pricing, and each loop is short and therefore easy to read.
    ///
    /// Start() is the only entry point; nothing here touches game managers at class-load time.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Guards Start against launching a second set of loops, and only Stop clears it.
        /// </summary>
        private static bool _running;
        /// <summary>
        /// Handles of the launched loops, used only for the ActiveLoops count; Stop kills by tag
        /// instead.
        /// </summary>
        private static readonly List<CoroutineHandle> _handles = new List<CoroutineHandle>(8);

        public static bool Running { get { return _running; } }
        /// <summary>
        /// Counts the handles launched by the last Start (eight), not loops confirmed alive, and
        /// reads zero after Stop.
        /// </summary>
        public static int ActiveLoops { get { return _handles.Count; } }

        public static void Start()
        {
            // A second call while running returns here, so the loops are never doubled; Restart is
            // the way to relaunch them.
            if (_running)
            {
                return;
            }

            // The segment is read once here, so a changed MEC Segment choice only moves the loops
            // after a Restart.
            Segment seg = GameClock.WorkSegment;
            _handles.Clear();

            _handles.Add(Timing.RunCoroutine(PriceLoop(), seg, Rt.CoTag));
            _handles.Add(Timing.RunCoroutine(PopulationLoop(), seg, Rt.CoTag));
            _handles.Add(Timing.RunCoroutine(EconomyLoop(), seg, Rt.CoTag));
            _handles.Add(Timing.RunCoroutine(StorageLoop(), seg, Rt.CoTag));
            _handles.Add(Timing.RunCoroutine(TradeLoop(), seg, Rt.CoTag));
            _handles.Add(Timing.RunCoroutine(EventLoop(), seg, Rt.CoTag));
            _handles.Add(Timing.RunCoroutine(SiegeObserverLoop(), seg, Rt.CoTag));
            // The lifecycle observer runs on real time rather than the work segment, so it still
            // sees a world open or close while the manual game clock is frozen.
            _handles.Add(Timing.RunCoroutine(LifecycleObserverLoop(), Segment.RealtimeUpdate, Rt.CoTag));

            _running = true;
            Log.Info("Economy engine started: " + _handles.Count + " coroutines on segment " + seg + ".");
        }

        public static void Stop()
        {
            try
            {
                // Kills every coroutine that carries the mod tag, including both observers, and
                // reports how many there were.
                int killed = Timing.KillCoroutines(Rt.CoTag);
                _handles.Clear();
                _running = false;
                // With _wasInGame reset, a later Start inside an open world looks like a fresh
                // entry. Restart keeps both flags, so the open world's economy carries on.
                _wasInGame = false;
                _wasAttacking = false;
                Log.Info("Economy engine stopped (" + killed + " coroutine(s) killed).");
            }
            catch (Exception ex)
            {
                Log.Ex("Engine.Stop", ex);
            }
        }

        public static void Restart()
        {
            // The flags are saved before Stop clears them and written back before Start, so
            // neither observer sees an edge: the siege observer does not charge a second war levy
            // in the middle of a wave.
            bool inGame = _wasInGame, attacking = _wasAttacking;
            Stop();
            _wasInGame = inGame;
            _wasAttacking = attacking;
            Start();
        }

        // ---------------------------------------------------------------- price loop

        private static IEnumerator<float> PriceLoop()
        {
            // The baseline is taken when the coroutine starts, so a loop relaunched by Restart
            // never counts time from before the restart.
            float last = GameClock.SegmentNow;
            while (true)
            {
                // A setting of 0 or below becomes a 0.05 s wait.
                yield return Timing.WaitForSeconds(Mathf.Max(0.05f, C.PriceTickSeconds.Value));
                float now = GameClock.SegmentNow;
                // The interval is measured rather than assumed, because the wait can resume a
                // little late. Example: a 1 s setting that resumes at 1.03 s passes dt = 1.03 to
                // pricing.
                float dt = now - last;
                last = now;

                // Skips a tick in which the segment clock did not move, such as a frozen manual
                // clock, so Pricing.Tick never receives a zero or negative dt.
                if (dt <= 0f)
                {
                    continue;
                }

                SafePrice(dt);
            }
        }

        private static void SafePrice(float dt)
        {
            try
            {
                // Pricing only needs Econ to be built, so unlike the other work loops it runs even
                // while Rt.EconomyLive is false.
                if (!Econ.Initialised)
                {
                    return;
                }

                Pricing.Tick(dt);
            }
            catch (Exception ex)
            {
                Log.Ex("PriceLoop", ex);
            }
        }

        // ---------------------------------------------------------------- population loop

        private static IEnumerator<float> PopulationLoop()
        {
            while (true)
            {
                // There are at least 0.25 s between scan passes.
                yield return Timing.WaitForSeconds(Mathf.Max(0.25f, C.PopulationTickSeconds.Value));

                if (!Rt.EconomyLive)
                {
                    continue;
                }

                // The game's own building list. It can shrink during the scan, which is checked per chunk.
                List<Building> buildings = null;
                try
                {
                    // Reading the manager can throw while the game is half set up; a failure skips
                    // this pass and the loop tries again next interval.
                    buildings = EntityManager.instance.allBuildings;
                }
                catch (Exception ex)
                {
                    Log.Ex("PopulationLoop.acquire", ex);
                }

                if (buildings == null)
                {
                    continue;
                }

                // A wall-clock start, so LastPopulationScanMs spans every frame the pass yields
                // across.
                float t0 = Time.realtimeSinceStartup;
                // Opens a pass that takes ScanOne per building and is closed by EndScan in
                // FinishScan.
                Population.BeginScan();

                // The scan is spread over frames, a per-frame budget of buildings at a time.
                int budget = Mathf.Max(4, C.ScanBuildingsPerFrame.Value);
                // Counts buildings scanned since the last yield. Example: 100 buildings with a
                // budget of 30 yield after the 30th, 60th and 90th, spreading one pass over four
                // frames.
                int done = 0;
                // The bound is fixed here and only ever lowered, so buildings added in the middle
                // of a pass wait for the next one.
                int count = buildings.Count;

                for (int i = 0; i < count; i++)
                {
                    // ScanIndex returns false only when i is past the end of the live list, which
                    // ends the pass early; a building that throws is logged and skipped instead.
                    if (!ScanIndex(buildings, i))
                    {
                        break;
                    }

                    done++;
                    if (done >= budget)
                    {
                        done = 0;
                        // Waits one frame before the next chunk.
                        yield return float.NegativeInfinity;

                        // Buildings disappear during sieges and construction. Re-read the live count
                        // once per chunk rather than treating a shrunken list as fatal.
                        if (!Rt.EconomyLive)
                        {
                            // The world closed in the middle of a pass; the loop stops here, but
                            // FinishScan below still closes out the partial pass.
                            break;
                        }
                        if (buildings.Count < count)
                        {
                            // Lowering the bound ends the loop at the new end of the list, and
                            // ScanIndex still guards against a shrink that happens between these
                            // checks.
                            count = buildings.Count;
                        }
                    }
                }

                FinishScan(t0);
            }
        }

        private static bool ScanIndex(List<Building> buildings, int i)
        {
            try
            {
                if (i >= buildings.Count)
                {
                    return false;
                }

                Population.ScanOne(buildings[i]);
                return true;
            }
            catch (Exception ex)
            {
                Log.Ex("PopulationLoop.scan", ex);
                // Returning true keeps the pass going past a building that throws.
                return true;
            }
        }

        private static void FinishScan(float t0)
        {
            try
            {
                // Runs after the last ScanOne of the pass, whether the pass completed or was cut
                // short; capacity and housing growth follow EndScan in this order.
                Population.EndScan();
                Storage.RecomputeCapacity();
                Population.TryGrowHousing();
                // Wall time in milliseconds across every frame of the pass, not only the time
                // spent scanning.
                Econ.LastPopulationScanMs = (Time.realtimeSinceStartup - t0) * 1000f;
            }
            catch (Exception ex)
            {
                Log.Ex("PopulationLoop.finish", ex);
            }
        }

        // ---------------------------------------------------------------- economy loop

        private static IEnumerator<float> EconomyLoop()
        {
            float last = GameClock.SegmentNow;
            while (true)
            {
                // There are at least 0.1 s between economy ticks.
                yield return Timing.WaitForSeconds(Mathf.Max(0.1f, C.EconomyTickSeconds.Value));
                float now = GameClock.SegmentNow;
                float dt = now - last;
                last = now;

                if (dt <= 0f)
                {
                    continue;
                }

                SafeEconomy(dt);
            }
        }

        private static void SafeEconomy(float dt)
        {
            try
            {
                if (!Rt.EconomyLive)
                {
                    return;
                }

                // Population ticks first, then Treasury, and both receive the same measured dt.
                Population.Tick(dt);
                Treasury.Tick(dt);
            }
            catch (Exception ex)
            {
                Log.Ex("EconomyLoop", ex);
            }
        }

        // ---------------------------------------------------------------- storage loop

        private static IEnumerator<float> StorageLoop()
        {
            float last = GameClock.SegmentNow;
            while (true)
            {
                // There are at least 0.5 s between storage ticks.
                yield return Timing.WaitForSeconds(Mathf.Max(0.5f, C.StorageTickSeconds.Value));
                float now = GameClock.SegmentNow;
                float dt = now - last;
                last = now;

                if (dt <= 0f)
                {
                    continue;
                }

                SafeStorage(dt);
            }
        }

        private static void SafeStorage(float dt)
        {
            try
            {
                if (!Rt.EconomyLive)
                {
                    return;
                }

                Storage.Tick(dt);
            }
            catch (Exception ex)
            {
                Log.Ex("StorageLoop", ex);
            }
        }

        // ---------------------------------------------------------------- trade loop

        private static IEnumerator<float> TradeLoop()
        {
            while (true)
            {
                // Trade and event ticks take no elapsed time, so only their interval settings set
                // their pace.
                yield return Timing.WaitForSeconds(Mathf.Max(0.5f, C.TradeTickSeconds.Value));
                SafeTrade();
            }
        }

        private static void SafeTrade()
        {
            try
            {
                if (!Rt.EconomyLive)
                {
                    return;
                }

                Trade.Tick();
            }
            catch (Exception ex)
            {
                Log.Ex("TradeLoop", ex);
            }
        }

        // ---------------------------------------------------------------- event loop

        private static IEnumerator<float> EventLoop()
        {
            while (true)
            {
                // There are at least 1 s between event ticks.
                yield return Timing.WaitForSeconds(Mathf.Max(1f, C.EventTickSeconds.Value));
                SafeEvents();
            }
        }

        private static void SafeEvents()
        {
            try
            {
                if (!Rt.EconomyLive)
                {
                    return;
                }

                Events.Tick();
            }
            catch (Exception ex)
            {
                Log.Ex("EventLoop", ex);
            }
        }

        // ---------------------------------------------------------------- siege observer (detects wave start and end)

        private static bool _wasAttacking;
        /// <summary>
        /// The wave number captured when an attack began, used for plunder once that attack ends;
        /// it is -1 until the first attack seen in a world.
        /// </summary>
        private static int _lastWaveSeen = -1;

        private static IEnumerator<float> SiegeObserverLoop()
        {
            while (true)
            {
                // A fixed 0.5 s poll on the work segment, not tied to any setting.
                yield return Timing.WaitForSeconds(0.5f);
                SafeSiegeObserve();
            }
        }

        private static void SafeSiegeObserve()
        {
            try
            {
                if (!Rt.EconomyLive)
                {
                    // Clearing the flag while the gate is closed means an attack already under way
                    // when the town goes live is handled as a new start.
                    _wasAttacking = false;
                    return;
                }

                InvasionManager im = InvasionManager.instance;
                if (im == null)
                {
                    _wasAttacking = false;
                    return;
                }

                // Edge detection: the rising edge (an attack begins) charges the levy and dents
                // satisfaction, the falling edge pays plunder and repairs, and a steady state does
                // nothing.
                bool attacking = im.attackInProgress;
                int wave = im.currentWave;

                if (attacking && !_wasAttacking)
                {
                    _lastWaveSeen = wave;
                    if (C.MasterEnable.Value && C.EnableSiegeEconomy.Value)
                    {
                        Treasury.ChargeWarLevy(wave);
                        // A siege dents satisfaction.
                        float hit = C.SiegeSatisfactionHit.Value;
                        if (hit > 0f)
                        {
                            // Example: satisfaction 0.7 with a hit of 0.2 becomes 0.5, and a hit
                            // larger than the current value floors it at 0; efficiency is then
                            // recomputed from the lowered value right away.
                            Econ.Satisfaction = Mathf.Clamp01(Econ.Satisfaction - hit);
                            Population.RecomputeEfficiency();
                        }
                    }

                    // This loop only logs the closed roads and does not stop caravans itself.
                    if (C.TradeBlockedDuringSiege.Value)
                    {
                        Log.Verbose("Roads closed for wave " + wave + "; caravans suspended.");
                    }
                }
                else if (!attacking && _wasAttacking)
                {
                    if (C.MasterEnable.Value && C.EnableSiegeEconomy.Value)
                    {
                        // Falls back to the current wave when the recorded start wave is not
                        // positive.
                        Treasury.AwardWavePlunder(_lastWaveSeen > 0 ? _lastWaveSeen : wave);
                        Treasury.PayRepairs();
                    }

                    // The first caravan after the road reopens comes soon, but not instantly.
                    Econ.NextCaravanAt = GameClock.SegmentNow + Mathf.Min(20f, C.CaravanIntervalSeconds.Value);
                }

                // Stored after both branches so that each edge is acted on exactly once.
                _wasAttacking = attacking;
            }
            catch (Exception ex)
            {
                Log.Ex("SiegeObserver", ex);
            }
        }

        // ---------------------------------------------------------------- lifecycle observer (world open and exit)

        private static bool _wasInGame;

        private static IEnumerator<float> LifecycleObserverLoop()
        {
            while (true)
            {
                // Polls four times per real second.
                yield return Timing.WaitForSeconds(0.25f);
                SafeLifecycleObserve();
            }
        }

        private static void SafeLifecycleObserve()
        {
            try
            {
                GameManager gm = GameManager.instance;
                if (gm == null)
                {
                    _wasInGame = false;
                    return;
                }

                // Loading counts as out of game, so entry fires only once loading has finished,
                // and loadSavedData is read at that moment.
                bool inGame = gm.gameInProgress && !gm.isLoading;

                if (inGame && !_wasInGame)
                {
                    OnGameBegin(gm.loadSavedData);
                }
                else if (!inGame && _wasInGame)
                {
                    OnGameEnd();
                }

                _wasInGame = inGame;
            }
            catch (Exception ex)
            {
                Log.Ex("LifecycleObserver", ex);
            }
        }

        /// <summary>
        /// A game world opened. Economy state is per world, so it is rebuilt here and never carried between
        /// save slots. Loading restores the mod's own persisted figures when persistence is on.
        /// </summary>
        public static void OnGameBegin(bool fromSave)
        {
            try
            {
                // The reset comes first, so Persist.Load writes over fresh state rather than over
                // the previous world's figures.
                Econ.ResetForNewGame();
                Treasury.Reset();
                _wasAttacking = false;
                // Siege tracking restarts with the world, so the first attack seen in it is a
                // rising edge.
                _lastWaveSeen = -1;

                if (fromSave && C.PersistEconomyState.Value)
                {
                    Persist.Load();
                }

                // Fire the game-start rule set once.
                Events.FireGameStartRules();

                Log.Info(fromSave ? "Economy resumed from save." : "Economy initialised for a new game.");
            }
            catch (Exception ex)
            {
                Log.Ex("Engine.OnGameBegin", ex);
            }
        }

        public static void OnGameEnd()
        {
            try
            {
                // Saves on every exit edge while persistence is on, including the exit from a game
                // that was started new.
                if (C.PersistEconomyState.Value)
                {
                    Persist.Save();
                }
                _wasAttacking = false;
            }
            catch (Exception ex)
            {
                Log.Ex("Engine.OnGameEnd", ex);
            }
        }
    }
}
