using System;
using MEC;
using UnityEngine;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// The Manual Timeframe bridge.
    ///
    /// Instead of feeding MEC's Manual Timeframe the wall clock, we feed it the TimeManager's GAME CLOCK,
    /// which stops when the game pauses.
    ///
    /// While the game is paused the timeframe stops, because the delta we report is zero. Everything we
    /// run on the manual segment simply does not happen. In-game seconds are what matter.
    ///
    /// A long absence lands as one large delta and is clamped, so returning to the game does not detonate.
    /// </summary>
    public static class GameClock
    {
        private static float _clock;        // seconds of in-game time since our first pulse
        private static float _lastGameTime; // the last game time we saw, which is how we turn it into a delta
        private static bool _primed;
        private static bool _installed;

        /// <summary>In-game seconds since the bridge first ran this session.</summary>
        public static float Now => _clock;

        /// <summary>True when the game clock did not advance on the last pulse.</summary>
        public static bool Frozen { get; private set; }

        public static bool Installed => _installed;

        public static void Install()
        {
            if (_installed)
            {
                return;
            }

            try
            {
                Timing t = Timing.Instance;
                if (t == null)
                {
                    Log.Warn("MEC Timing instance unavailable; game-clock bridge not installed.");
                    return;
                }

                // MEC now reads our function instead of the wall clock, so every wait on the
                // manual segment is measured in game seconds.
                t.SetManualTimeframeTime = ManualClockFunc;

                // The timeframe now advances itself, in game seconds.
                t.AutoTriggerManualTimeframe = true;

                // The fallback 0.14285715 is 1/7 s, about seven slow updates per second. The clamp
                // keeps any configured rate between 0.008 s and 1 s.
                t.TimeBetweenSlowUpdateCalls = Mathf.Clamp(C.MecSlowUpdateRate != null ? C.MecSlowUpdateRate.Value : 0.14285715f, 0.008f, 1f);
                t.ProfilerDebugAmount = (C.MecProfilerTags != null && C.MecProfilerTags.Value) ? DebugInfoType.SeperateCoroutines : DebugInfoType.None;

                // Set only after every step succeeded, so a failed install can be retried by
                // calling Install again.
                _installed = true;
                Log.Info("MEC Pro v3.17.0 game-clock bridge installed (ManualTimeframe follows TimeManager).");
            }
            catch (Exception ex)
            {
                Log.Ex("GameClock.Install", ex);
            }
        }

        // Returns game seconds since we first ran. A pause reads as a zero delta.
        private static float ManualClockFunc(float lastKnown)
        {
            try
            {
                if (TimeManager.instance == null)
                {
                    // With no TimeManager the clock holds still. Unpriming makes the first reading
                    // after it returns a new baseline rather than a delta.
                    _primed = false;
                    Frozen = true;
                    return _clock;
                }

                float gameTime = TimeManager.time;

                // The first reading only records the baseline and advances nothing. Otherwise the
                // whole game time so far would land as one jump.
                if (!_primed)
                {
                    _lastGameTime = gameTime;
                    _primed = true;
                    Frozen = true;
                    return _clock;
                }

                float delta = gameTime - _lastGameTime;
                _lastGameTime = gameTime;

                // A game time that goes backwards adds nothing. _clock therefore never decreases,
                // and neither does Now.
                if (delta < 0f)
                {
                    delta = 0f;
                }

                // Long pauses and very long catch-ups arrive as one large jump, so it is clamped.
                if (delta > 2f)
                {
                    delta = 2f;
                }

                // A negative delta clamped to zero also reads as Frozen.
                Frozen = delta <= 0f;
                _clock += delta;
                return _clock;
            }
            catch (Exception ex)
            {
                Log.Ex("GameClock.ManualClockFunc", ex);
                // On failure the clock holds its last value, which reads as a pause rather than a
                // jump.
                return _clock;
            }
        }

        /// <summary>The MEC segment the economy work runs on; the manual one unless configured otherwise.</summary>
        public static Segment WorkSegment
        {
            get
            {
                if (C.MecSegment == null)
                {
                    return Segment.ManualTimeframe;
                }

                switch (C.MecSegment.Value)
                {
                    case MecSegmentChoice.Update:
                        return Segment.Update;
                    case MecSegmentChoice.SlowUpdate:
                        return Segment.SlowUpdate;
                    case MecSegmentChoice.RealtimeUpdate:
                        return Segment.RealtimeUpdate;
                    case MecSegmentChoice.GameClockManual:
                    default:
                        return Segment.ManualTimeframe;
                }
            }
        }

        /// <summary>
        /// "Now" expressed on the chosen segment. For the manual segment this IS the game clock. Keeping
        /// the relationship measured against the same segment means a player who overrides MEC Segment can
        /// not desynchronise the sampler.
        /// </summary>
        public static float SegmentNow
        {
            get
            {
                // Each loop computes dt on the same clock its waits run on, whichever segment is
                // chosen.
                switch (WorkSegment)
                {
                    case Segment.ManualTimeframe:
                        return _clock;
                    case Segment.RealtimeUpdate:
                        return Time.realtimeSinceStartup;
                    default:
                        return Time.time;
                }
            }
        }

        public static void ApplyLiveSettings()
        {
            // Before Install there is nothing to update; Install applies these settings itself.
            if (!_installed)
            {
                return;
            }

            try
            {
                Timing t = Timing.Instance;
                if (t == null)
                {
                    return;
                }

                // Same 0.008 s to 1 s clamp as Install, so live edits stay in range.
                t.TimeBetweenSlowUpdateCalls = Mathf.Clamp(C.MecSlowUpdateRate.Value, 0.008f, 1f);
                t.ProfilerDebugAmount = C.MecProfilerTags.Value ? DebugInfoType.SeperateCoroutines : DebugInfoType.None;
            }
            catch (Exception ex)
            {
                Log.Ex("GameClock.ApplyLiveSettings", ex);
            }
        }

        /// <summary>How many coroutines are running on each segment, for the measurement HUD.</summary>
        public static void GetCoroutineCounts(out int manual, out int update, out int slow, out int realtime)
        {
            manual = 0;
            update = 0;
            slow = 0;
            realtime = 0;

            try
            {
                Timing t = Timing.Instance;
                if (t == null)
                {
                    return;
                }

                manual = t.ManualTimeframeCoroutines;
                update = t.UpdateCoroutines;
                slow = t.SlowUpdateCoroutines;
                realtime = t.RealtimeUpdateCoroutines;
            }
            catch
            {
            }
        }
    }
}
