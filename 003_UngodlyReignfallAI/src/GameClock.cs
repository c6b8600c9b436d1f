using System;
using MEC;
using UnityEngine;

namespace UngodlyReignfallAI
{
    // The game's pause is not Time.timeScale: TimeManager owns game time and its
    // scale. MEC's ManualTimeframe segment is driven from TimeManager.time, so
    // work on that segment advances with the game clock and holds still while
    // the game is paused.

    /// <summary>
    /// The single tick truth. The per-tick deltas of the game clock are
    /// integrated into an accumulator, each delta clamped to between zero and
    /// two seconds.
    /// </summary>
    public static class GameClock
    {
        /// <summary>
        /// One read never adds more than this, so a stall or a jump in TimeManager.time advances
        /// the clock by at most two seconds.
        /// </summary>
        private const float MaxTickSeconds = 2f;

        private static float _clock;
        private static float _lastGameTime;
        private static bool _primed;
        private static bool _installed;

        public static float Now { get { return _clock; } }

        /// <summary>True while the game clock does not advance.</summary>
        public static bool Frozen { get; private set; }

        public static bool Installed { get { return _installed; } }

        public static void Install()
        {
            if (_installed) return;
            try
            {
                var t = MEC.Timing.Instance;
                if (t == null)
                {
                    Log.Warn("MEC Timing instance unavailable; game-clock bridge not installed.");
                    return;
                }
                // MEC asks this function for the ManualTimeframe time, so WaitForSeconds on that
                // segment counts in _clock units.
                t.SetManualTimeframeTime = ManualClockFunc;
                t.AutoTriggerManualTimeframe = true;
                ApplyLiveSettings();
                // Set only after the bridge is wired, so a failed attempt can be retried by
                // calling Install again.
                _installed = true;
                Log.Info("MEC Pro game-clock bridge installed (ManualTimeframe follows TimeManager).");
            }
            catch (Exception ex) { Log.Ex("GameClock.Install", ex); }
        }

        private static float ManualClockFunc(float lastKnown)
        {
            try
            {
                if (TimeManager.instance == null)
                {
                    // Dropping the anchor makes the next battle re-prime, so the gap between
                    // battles is never added to the clock.
                    _primed = false;
                    Frozen = true;
                    return _clock;
                }
                float gt = TimeManager.time;
                if (!_primed)
                {
                    // First read after the game clock appears: record the anchor
                    // without contributing delta.
                    _lastGameTime = gt;
                    _primed = true;
                    Frozen = true;
                    return _clock;
                }
                float dt = gt - _lastGameTime;
                _lastGameTime = gt;
                if (dt < 0f) dt = 0f;        // a battle restart re-anchors earlier
                if (dt > MaxTickSeconds) dt = MaxTickSeconds;
                // Frozen whenever the clamped delta is zero: paused, or time went backwards.
                Frozen = dt <= 0f;
                // _clock never decreases, so deadlines compared against Now hold across battle
                // restarts.
                _clock += dt;
                return _clock;
            }
            catch (Exception ex) { Log.Ex("GameClock.ManualClockFunc", ex); return _clock; }
        }

        public static Segment WorkSegment
        {
            get
            {
                // Until the setting is bound, work runs on the game clock.
                if (C.MecSegment == null) return Segment.ManualTimeframe;
                switch (C.MecSegment.Value)
                {
                    case MecSegmentChoice.Update: return Segment.Update;
                    case MecSegmentChoice.SlowUpdate: return Segment.SlowUpdate;
                    case MecSegmentChoice.RealtimeUpdate: return Segment.RealtimeUpdate;
                    default: return Segment.ManualTimeframe;
                }
            }
        }

        /// <summary>
        /// "Now" on whatever clock the work segment lives on.
        /// </summary>
        public static float SegmentNow
        {
            get
            {
                switch (WorkSegment)
                {
                    // Must match the clock of WorkSegment, or waits and deadlines would be
                    // measured in different units.
                    case Segment.ManualTimeframe: return _clock;
                    case Segment.RealtimeUpdate: return Time.realtimeSinceStartup;
                    default: return Time.time;
                }
            }
        }

        public static bool GamePaused
        {
            // No TimeManager at all counts as paused.
            get { var tm = TimeManager.instance; return tm == null || tm.timeScale <= 0f; }
        }

        public static void ApplyLiveSettings()
        {
            try
            {
                var t = MEC.Timing.Instance;
                if (t == null) return;
                // The fallback is one seventh of a second; the clamp keeps any configured value
                // between 8 ms and 1 s.
                t.TimeBetweenSlowUpdateCalls = Mathf.Clamp(
                    C.MecSlowUpdateRate != null ? C.MecSlowUpdateRate.Value : 0.14285715f, 0.008f, 1f);
                t.ProfilerDebugAmount = (C.MecProfilerTags != null && C.MecProfilerTags.Value)
                    ? DebugInfoType.SeperateCoroutines : DebugInfoType.None;
            }
            catch (Exception ex) { Log.Ex("GameClock.ApplyLiveSettings", ex); }
        }
    }
}
