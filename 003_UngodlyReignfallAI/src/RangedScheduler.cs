/*
 * Holds ranged shots with a due time on GameClock and fires each one once that time is reached.
 * Schedule clamps a negative delay to zero, so such a shot fires on the next Flush. Flush drops
 * shots whose AI is gone or disabled, removes each due shot before firing it through
 * UnitBrain.RangedAttack, and logs a throw without stopping the loop.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Releases each scheduled ranged shot once its delay has passed on the game clock.
    /// </summary>
    public static class RangedScheduler
    {
        private struct Shot
        {
            public CharacterAI Ai;
            public float Due;
        }

        private static readonly List<Shot> _shots = new List<Shot>(128);

        public static int Pending { get { return _shots.Count; } }

        public static void Schedule(CharacterAI ai, float delay)
        {
            _shots.Add(new Shot { Ai = ai, Due = GameClock.Now + Mathf.Max(0f, delay) });
            Telemetry.RangedShotsScheduled++;
        }

        public static void Flush()
        {
            var now = GameClock.Now;
            // Walking backward lets RemoveAt run inside the loop without skipping the next entry.
            for (var i = _shots.Count - 1; i >= 0; i--)
            {
                var shot = _shots[i];
                if (shot.Ai == null)
                {
                    _shots.RemoveAt(i);
                    continue;
                }
                if (shot.Due > now)
                {
                    continue;
                }
                _shots.RemoveAt(i);
                if (!shot.Ai.isActiveAndEnabled)
                {
                    continue;
                }
                try { UnitBrain.RangedAttack(shot.Ai); }
                catch (System.Exception e) { Log.Ex("RangedScheduler", e); }
            }
        }

        public static void Clear()
        {
            _shots.Clear();
        }
    }
}
