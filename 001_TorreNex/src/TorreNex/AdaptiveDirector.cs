using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using HarmonyLib;

namespace TorreNex
{
    /* ====================================================================== *
     *  SELF-TUNING DIFFICULTY DIRECTOR
     * ====================================================================== */

    /// <summary>
    /// Watches wave outcomes and returns a single multiplier (the "scalar") that every other
    /// subsystem samples when it builds a wave.
    /// </summary>
    public static class AdaptiveDirector
    {
        /// <summary>The live difficulty multiplier. 1.0 is completely neutral.</summary>
        public static float Scalar = 1f;

        /// <summary>Description of the last decision.</summary>
        public static string LastDecision = "no data yet";

        public static int WavesRecorded { get; private set; }
        public static float LastClearSeconds { get; private set; }
        public static float LastLossScore { get; private set; }

        /// <summary>
        /// Both queues are pushed and trimmed together, so they always hold the same number of
        /// waves.
        /// </summary>
        private static readonly Queue<float> _clearTimes = new Queue<float>();
        private static readonly Queue<float> _lossScores = new Queue<float>();

        /// <summary>Clears all recorded history so a fresh run starts neutral.</summary>
        public static void Reset()
        {
            Scalar = 1f;
            _clearTimes.Clear();
            _lossScores.Clear();
            // Dropping the open flag makes an end-of-wave call that arrives after a reset do
            // nothing, instead of measuring against the old snapshot.
            _waveOpen = false;
            WavesRecorded = 0;
            LastClearSeconds = 0f;
            LastLossScore = 0f;
            LastDecision = "reset";
        }

        private static float _waveStartClock;
        private static int _playerSquadsAtStart;
        private static int _buildingsAtStart;
        private static bool _waveOpen;

        /// <summary>Snapshot the state at the start of a wave so we can measure how it went.</summary>
        public static void NoteWaveStart()
        {
            _waveStartClock = GameClock.SegmentNow;
            _playerSquadsAtStart = CountPlayerSquads();
            _buildingsAtStart = CountBuildings();
            _waveOpen = true;
        }

        /// <summary>
        /// Compare the end-of-wave state to the snapshot and decide whether to loosen or
        /// tighten the director, based on the clear time and the share of squads and
        /// buildings lost.
        /// </summary>
        public static void NoteWaveEnd()
        {
            // An end without a matching start, or a second end for the same wave, is ignored.
            if (!_waveOpen) return;
            _waveOpen = false;
            // With the director off the wave is still closed, but nothing is recorded and the
            // scalar is left alone.
            if (C.Director.Value == DirectorStrategy.Off) return;

            // Floored at zero in case the segment clock reads earlier than the stored start.
            float durationSec = Mathf.Max(0f, GameClock.SegmentNow - _waveStartClock);
            int squadsNow = CountPlayerSquads();
            int buildingsNow = CountBuildings();

            // Reinforcements or new buildings count as zero loss, never as a negative one.
            int squadsLost = Mathf.Max(0, _playerSquadsAtStart - squadsNow);
            int buildingsLost = Mathf.Max(0, _buildingsAtStart - buildingsNow);
            // A start count of zero gives a ratio of 0 rather than a division by zero.
            float squadRatioLost = _playerSquadsAtStart > 0 ? (float)squadsLost / _playerSquadsAtStart : 0f;
            // Example: losing 2 of 4 squads and 3 of 10 buildings scores 0.5*0.7 + 0.3*1.3 = 0.74
            // below. Losing every building alone gives 1.3, which is clamped to 1.
            float buildingRatioLost = _buildingsAtStart > 0 ? (float)buildingsLost / _buildingsAtStart : 0f;
            // Buildings are weighted more heavily than squads.
            float lossScore = Mathf.Clamp01(squadRatioLost * 0.7f + buildingRatioLost * 1.3f);

            LastClearSeconds = durationSec;
            LastLossScore = lossScore;

            _clearTimes.Enqueue(durationSec);
            _lossScores.Enqueue(lossScore);
            // Kept at least 1. Lowering the setting trims the oldest entries at the next wave end.
            int window = Mathf.Max(1, C.DirWindow.Value);
            while (_clearTimes.Count > window) _clearTimes.Dequeue();
            while (_lossScores.Count > window) _lossScores.Dequeue();
            WavesRecorded++;

            Evaluate();
        }

        private static void Evaluate()
        {
            float avgClear = Average(_clearTimes);
            float avgLoss = Average(_lossScores);

            float fast = C.DirFastClear.Value;
            float slow = C.DirSlowClear.Value;
            // The two thresholds may be entered in either order. Equal values get a one-second
            // gap, so the Adaptive division by slow - fast is never by zero.
            Cfg.OrderPair(ref fast, ref slow);
            if (Mathf.Approximately(fast, slow)) slow = fast + 1f;

            // The weight only affects the threshold tests. The reason text shows the unweighted
            // average, and a weight above 1 can push loss past 1.
            float lossWeight = Mathf.Max(0f, C.DirLossWeight.Value);
            float loss = avgLoss * lossWeight;
            // Floored so that every move is at least 0.001.
            float stepUp = Mathf.Max(0.001f, C.DirStepUp.Value);
            float stepDown = Mathf.Max(0.001f, C.DirStepDown.Value);

            float before = Scalar;
            string reason;

            // Off and unknown strategies return before the clamp, so Scalar and LastDecision stay
            // as they were.
            switch (C.Director.Value)
            {
                case DirectorStrategy.Off:
                    return;

                case DirectorStrategy.Gentle:
                    // Same decision rules as Balanced, just with tiny moves.
                    stepUp *= 0.5f;
                    stepDown *= 0.5f;
                    goto case DirectorStrategy.Balanced;

                case DirectorStrategy.Balanced:
                    // Rising needs both a fast clear and light losses. Either a slow clear or
                    // heavy losses is enough to fall, so a fast clear with weighted loss above
                    // 0.55 still lowers the scalar.
                    if (avgClear <= fast && loss < 0.25f)
                    {
                        Scalar += stepUp;
                        reason = "cleared fast (" + avgClear.ToString("0") + "s) with light losses";
                    }
                    else if (avgClear >= slow || loss > 0.55f)
                    {
                        Scalar -= stepDown;
                        reason = "struggled (" + avgClear.ToString("0") + "s, loss " + avgLoss.ToString("0.00") + ")";
                    }
                    else
                    {
                        reason = "well matched; holding";
                    }
                    break;

                // The fast threshold is widened by 35%, so with fast = 60 s any average up to 81 s
                // counts. Slow clears alone never lower the scalar here; only weighted loss above
                // 0.8 does, and then at half the step.
                case DirectorStrategy.Aggressive:
                    // Only eases off when the player is actually in trouble.
                    if (avgClear <= fast * 1.35f && loss < 0.45f)
                    {
                        Scalar += stepUp * 1.4f;
                        reason = "handled it; pushing harder";
                    }
                    else if (loss > 0.8f)
                    {
                        Scalar -= stepDown * 0.5f;
                        reason = "heavy losses; easing slightly";
                    }
                    else
                    {
                        reason = "holding the pressure";
                    }
                    break;

                case DirectorStrategy.Adaptive:
                    // Continuous control: map the player's combined performance onto a target
                    // scalar between the configured min and max, then step toward it.
                    float speedScore = 1f - Mathf.Clamp01((avgClear - fast) / (slow - fast));
                    // Example: fast 60, slow 180 and an average of 120 s give a speed score of
                    // 0.5. A weighted loss of 0.2 gives 0.8, so performance is 0.5*0.55 + 0.8*0.45
                    // = 0.635.
                    float lossScore = 1f - Mathf.Clamp01(loss);
                    float performance = speedScore * 0.55f + lossScore * 0.45f; // 0 struggling .. 1 dominating
                    // With min 0.5 and max 2, a performance of 0.635 targets 0.5 + 0.635*1.5,
                    // about 1.45.
                    float target = Mathf.Lerp(C.DirMinScalar.Value, C.DirMaxScalar.Value, performance);
                    // A single evaluation moves by at most the larger of the two steps, whichever
                    // side the target lies on.
                    float maxStep = Mathf.Max(stepUp, stepDown);
                    Scalar = Mathf.MoveTowards(Scalar, target, maxStep);
                    reason = "performance " + performance.ToString("0.00") + " -> target x" + target.ToString("0.00");
                    break;

                default:
                    return;
            }

            // Final safety clamp, so no strategy can ever yield a silly value.
            float lo = C.DirMinScalar.Value;
            float hi = C.DirMaxScalar.Value;
            // Ordering the bounds keeps the clamp valid even when min and max are configured the
            // wrong way round.
            Cfg.OrderPair(ref lo, ref hi);
            Scalar = Mathf.Clamp(Scalar, lo, hi);

            // before was read ahead of the switch, so this shows only the change made by this
            // evaluation.
            LastDecision = "x" + before.ToString("0.00") + " -> x" + Scalar.ToString("0.00") + " (" + reason + ")";
            if (C.DiagLogDirector.Value)
            {
                Log.Info("Director: " + LastDecision + "  [avgClear=" + avgClear.ToString("0.0") + "s avgLoss=" + avgLoss.ToString("0.00") + " over " + _clearTimes.Count + " wave(s)]");
            }
        }

        private static float Average(Queue<float> q)
        {
            if (q.Count == 0) return 0f;
            float sum = 0f;
            foreach (float v in q) sum += v;
            return sum / q.Count;
        }

        /* ------------- scalar samplers --------------------------------------------------
         * Each director part is neutral (1.0) when its feature (or the whole director) is
         * disabled. The budget additionally applies LinkBridge's budget factor on top.
         * ------------------------------------------------------------------------------*/

        public static float BudgetScalar
        {
            get
            {
                // LinkBridge's factor applies even when the director is off or kept out of the
                // budget.
                float core = (C.Director.Value == DirectorStrategy.Off || !C.DirAffectsBudget.Value) ? 1f : Scalar;
                return core * LinkBridge.BudgetFactor;
            }
        }

        public static float HealthScalar
        {
            get
            {
                if (C.Director.Value == DirectorStrategy.Off || !C.DirAffectsHealth.Value) return 1f;
                return Scalar;
            }
        }

        /// <summary>
        /// Inverse of the director scalar: a higher scalar gives a smaller pacing value.
        /// </summary>
        public static float PacingScalar
        {
            get
            {
                if (C.Director.Value == DirectorStrategy.Off || !C.DirAffectsPacing.Value) return 1f;
                // The 0.05 floor caps pacing at 20 and avoids dividing by zero. A scalar of 1.25
                // gives 0.8.
                return 1f / Mathf.Max(0.05f, Scalar);
            }
        }

        /* ----------------------------------------------------------------- helpers */

        private static int CountPlayerSquads()
        {
            EntityManager em = EntityManager.instance;
            // A missing manager or squad list counts as zero squads.
            if (em == null || em.allSquads == null) return 0;
            int count = 0;
            for (int i = 0; i < em.allSquads.Count; i++)
            {
                Squad s = em.allSquads[i];
                if (s != null && s.team == Team.Defenders) count++;
            }
            return count;
        }

        private static int CountBuildings()
        {
            EntityManager em = EntityManager.instance;
            if (em == null || em.allBuildings == null) return 0;
            int count = 0;
            for (int i = 0; i < em.allBuildings.Count; i++)
            {
                Building b = em.allBuildings[i];
                // Count real structures only; walls and traps are excluded.
                if (b != null && !b.isWall && !b.isTrap) count++;
            }
            return count;
        }
    }
}
