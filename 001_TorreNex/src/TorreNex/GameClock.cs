// GameClock.cs — game clock for More Effective Coroutines (MEC Pro).
//
// The mod's coroutines can ride MEC's ManualTimeframe segment. We register a ManualTimeframe
// function built on TimeManager deltas so those coroutines tick in TimeManager-time rather than
// frame time. Every access to TimeManager is try-guarded.
using System;
using MEC;
using UnityEngine;

namespace TorreNex
{
    public static class GameClock
    {
        // Accumulated simulation seconds taken from TimeManager.
        private static float _clock;
        /// <summary>
        /// The raw TimeManager value from the last sample. Only differences between samples reach
        /// _clock.
        /// </summary>
        private static float _lastGameTime;
        private static bool _primed;
        private static bool _installed;

        /// <summary>Current game-clock value; monotonic, never decreases.</summary>
        public static float Now { get { return _clock; } }

        /// <summary>True when the last sample added no time — the sim is paused, changing levels,
        /// or TimeManager is unavailable.</summary>
        public static bool Frozen { get; private set; }

        /// <summary>Which MEC segment the work coroutines ride, per config; ManualTimeframe when
        /// the setting is unavailable.</summary>
        public static Segment WorkSegment
        {
            get
            {
                if (C.MecSegment == null) return Segment.ManualTimeframe;
                switch (C.MecSegment.Value)
                {
                    case MecSegmentChoice.Update: return Segment.Update;
                    case MecSegmentChoice.SlowUpdate: return Segment.SlowUpdate;
                    case MecSegmentChoice.RealtimeUpdate: return Segment.RealtimeUpdate;
                    case MecSegmentChoice.GameClockManual:
                    default: return Segment.ManualTimeframe;
                }
            }
        }

        /// <summary>Now-value of the work segment. Matches the segment's own coroutine clock so
        /// evaluator bookkeeping is measured on the SAME timebase the tick rate is decided on.</summary>
        public static float SegmentNow
        {
            get
            {
                switch (WorkSegment)
                {
                    // On other segments the game clock is not read, so this follows Unity time.
                    case Segment.ManualTimeframe: return _clock;
                    case Segment.RealtimeUpdate: return UnityEngine.Time.realtimeSinceStartup;
                    default: return UnityEngine.Time.time;
                }
            }
        }

        /// <summary>Registers the manual timeframe function and applies the slow-update rate and
        /// profiler setting. Runs only once.</summary>
        public static void Install()
        {
            // _installed is set only after success, so a call that found no Timing instance or
            // threw can retry later.
            if (_installed) return;
            try
            {
                Timing t = Timing.Instance;
                if (t == null) { Log.Warn("MEC Timing instance unavailable; game-clock bridge not installed."); return; }
                t.SetManualTimeframeTime = ManualClockFunc;
                t.AutoTriggerManualTimeframe = true;
                // Uses the constant when the config entry is not yet bound. Any value is held
                // within 0.008–1 seconds.
                t.TimeBetweenSlowUpdateCalls = Mathf.Clamp(C.MecSlowUpdateRate != null ? C.MecSlowUpdateRate.Value : 0.14285715f, 0.008f, 1f);
                t.ProfilerDebugAmount = C.MecProfilerTags != null && C.MecProfilerTags.Value ? DebugInfoType.SeperateCoroutines : DebugInfoType.None;
                _installed = true;
                Log.Info("MEC Pro game-clock bridge installed (ManualTimeframe follows TimeManager).");
            }
            catch (Exception ex) { Log.Ex("GameClock.Install", ex); }
        }

        /// <summary>Manual timeframe function. Returns accumulated simulated seconds
        /// (TimeManager-domain).</summary>
        private static float ManualClockFunc(float lastKnown)
        {
            // lastKnown is ignored because the clock is kept here. Any exception returns the clock
            // unchanged, so coroutines stall rather than jump.
            try
            {
                if (TimeManager.instance == null)
                {
                    // When TimeManager returns, the next sample sets a new baseline instead of
                    // adding the whole gap.
                    _primed = false;   // re-prime after the next level load
                    Frozen = true;
                    return _clock;
                }
                float gameTime = TimeManager.time;
                // The priming sample only records the baseline and adds no time.
                if (!_primed)
                {
                    _lastGameTime = gameTime;
                    _primed = true;
                    Frozen = true;
                    return _clock;
                }
                float delta = gameTime - _lastGameTime;
                _lastGameTime = gameTime;
                if (delta < 0f) delta = 0f;          // scene switch rewound the clock; don't go backwards
                // Game time jumping from 100 to 105 in one sample adds only 2 seconds.
                if (delta > 2f) delta = 2f;          // cap a post-loading-hitch mega-delta
                Frozen = delta <= 0f;                // paused or regression -> coroutines stall, not leap
                _clock += delta;
                return _clock;
            }
            catch (Exception ex) { Log.Ex("GameClock.ManualClockFunc", ex); return _clock; }
        }

        /// <summary>Re-apply live-tunable settings (slow-update rate, profiler tags).</summary>
        public static void ApplyLiveSettings()
        {
            // Does nothing before Install succeeds; Install applies the same settings itself.
            if (!_installed) return;
            try
            {
                Timing t = Timing.Instance;
                if (t == null) return;
                t.TimeBetweenSlowUpdateCalls = Mathf.Clamp(C.MecSlowUpdateRate.Value, 0.008f, 1f);
                t.ProfilerDebugAmount = C.MecProfilerTags.Value ? DebugInfoType.SeperateCoroutines : DebugInfoType.None;
            }
            catch (Exception ex) { Log.Ex("GameClock.ApplyLiveSettings", ex); }
        }
    }
}
