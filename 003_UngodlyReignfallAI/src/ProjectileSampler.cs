/*
 * Two static helpers run from the game loop. ProjectileSampler records a projectile's position
 * whenever Mark is called, and on Flush writes (marked position minus current position) divided by
 * the frame's delta time into the projectile's movementVelocity field, through a setter that
 * EnsureInit binds once. Slots live in a dense array, and instance IDs map to their indices. Mark
 * must come before Flush within a frame, because Flush clears each pending flag. Sentinel.Tick
 * compares each started, living character's position with the one stored on its agent state at the
 * previous tick and records jumps larger than an allowance built from run speed, impact momentum
 * and delta time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Derives Projectile.movementVelocity from position deltas through a bound field setter.
    /// Only writes while time actually advances.
    /// </summary>
    public static class ProjectileSampler
    {
        /// <summary>
        /// Per-projectile record holding the projectile, its transform, the position captured at
        /// the last Mark, and whether a Flush write is still owed.
        /// </summary>
        private struct Slot
        {
            public Projectile P;
            public Transform T;
            public Vector3 Prev;
            public bool Pending;
        }

        /// <summary>
        /// Only the first _count entries are live, and the array doubles in size when Mark finds it
        /// full.
        /// </summary>
        private static Slot[] _slots = new Slot[256];
        /// <summary>
        /// Entries can go stale after swap-removal or Clear, so Mark trusts an index only if it is
        /// below _count and its slot holds the same projectile.
        /// </summary>
        private static readonly Dictionary<int, int> _index = new Dictionary<int, int>(512);
        private static int _count;
        private static Action<Projectile, Vector3> SetVelocity;
        private static bool _init;

        /// <summary>True only once the field is found and bound.</summary>
        public static bool Ready { get; private set; }

        /// <summary>True once EnsureInit ran.</summary>
        public static bool Initialised
        {
            get { return _init; }
        }

        /// <summary>Binds the setter once. Safe to call repeatedly.</summary>
        public static void EnsureInit()
        {
            if (_init)
            {
                return;
            }
            // Set before the bind attempt, so a failed bind is not retried on later calls and
            // Ready stays false.
            _init = true;
            try
            {
                SetVelocity = FieldAccess.Setter<Projectile, Vector3>("movementVelocity");
                Ready = SetVelocity != null;
                Status = Ready ? "batching via " + FieldAccess.Backend : "OFF - Projectile.movementVelocity not found (the game's own projectile update runs)";
                if (Ready)
                {
                    Log.Info("Projectile sampler ready, " + FieldAccess.Backend + ".");
                }
                else
                {
                    Log.Warn("Projectile sampler disabled: " + Status);
                }
            }
            catch (Exception e)
            {
                Ready = false;
                Status = "OFF - " + e.GetType().Name + ": " + e.Message;
                Log.Ex("ProjectileSampler.EnsureInit", e);
            }
        }

        public static int Count
        {
            get { return _count; }
        }

        public static bool Mark(Projectile p, Transform t)
        {
            if (!_init)
            {
                EnsureInit();
            }
            if (!Ready)
            {
                return false;
            }
            int id = p.GetInstanceID();
            int idx;
            // For example, a stale entry pointing at index 7 while _count is 5 fails the check, so
            // a fresh slot is appended and the entry is remapped.
            if (!_index.TryGetValue(id, out idx) || idx >= _count || _slots[idx].P != p)
            {
                if (_count == _slots.Length)
                {
                    Array.Resize(ref _slots, _slots.Length * 2);
                }
                idx = _count++;
                _index[id] = idx;
                _slots[idx].P = p;
                _slots[idx].T = t;
            }
            // Overwritten on every Mark, so only the last Mark before a Flush sets the sampled
            // start position.
            _slots[idx].Prev = t.position;
            _slots[idx].Pending = true;
            return true;
        }

        public static void Flush()
        {
            if (!_init)
            {
                EnsureInit();
            }
            if (!Ready)
            {
                // With no setter bound, all marks are dropped so the slots and index do not grow.
                _count = 0;
                _index.Clear();
                return;
            }
            TimeManager tm = TimeManager.instance;
            // With no TimeManager, or when paused, pending flags are still cleared but no velocity
            // is written.
            bool live = tm != null && tm.timeScale > 0f;
            float dt = TimeManager.deltaTime;
            for (int i = 0; i < _count; i++)
            {
                if (_slots[i].P == null)
                {
                    // A destroyed projectile is removed by moving the last slot into i, updating
                    // that slot's index entry, clearing the old last slot and revisiting i. The
                    // removed ID's index entry is left for the rebuild below.
                    int last = --_count;
                    if (i != last)
                    {
                        _slots[i] = _slots[last];
                        if (_slots[i].P != null)
                        {
                            _index[_slots[i].P.GetInstanceID()] = i;
                        }
                    }
                    _slots[last] = default(Slot);
                    i--;
                    continue;
                }
                if (!_slots[i].Pending)
                {
                    continue;
                }
                _slots[i].Pending = false;
                Projectile p = _slots[i].P;
                if (!p.isActiveAndEnabled || !live)
                {
                    continue;
                }
                // For example, Prev (0,0,10), current (0,0,11) and dt 0.02 give (0,0,-50).
                SetVelocity(p, (_slots[i].Prev - _slots[i].T.position) / dt);
                Telemetry.ProjectileSamples++;
            }
            // Rebuilds the index from live slots once stale entries pile up. With _count 100, it
            // rebuilds above 456 entries.
            if (_index.Count > _count * 2 + 256)
            {
                _index.Clear();
                for (int i = 0; i < _count; i++)
                {
                    if (_slots[i].P != null)
                    {
                        _index[_slots[i].P.GetInstanceID()] = i;
                    }
                }
            }
        }

        /// <summary>
        /// Resets only the count and index. Old slot contents are overwritten field by field when
        /// Mark reuses those slots.
        /// </summary>
        public static void Clear()
        {
            _count = 0;
            _index.Clear();
        }

        public static string Status = "not initialised yet";
    }

    /// <summary>
    /// Watches soldier positions and counts jumps larger than running speed and impact momentum
    /// allow for the elapsed time; optionally logs them.
    /// </summary>
    public static class Sentinel
    {
        public static void Tick()
        {
            if (!C.Sentinel.Value)
            {
                return;
            }
            EntityManager em = EntityManager.instance;
            if (em == null || em.allCharacters == null)
            {
                return;
            }
            // Clamped so a negative delta cannot shrink the allowance below the gate.
            float dt = Mathf.Max(0f, TimeManager.deltaTime);
            float gate = C.SentinelJumpMeters.Value;
            List<Character> list = em.allCharacters;
            for (int i = 0; i < list.Count; i++)
            {
                Character c = list[i];
                if (c == null || c.myTransform == null)
                {
                    continue;
                }
                AgentState a = Registry.AgentOrNull(c);
                if (a == null || !a.Started)
                {
                    continue;
                }
                Vector3 pos = c.myTransform.position;
                if (!c.status.isAlive)
                {
                    // Forgetting the position of a dead character stops a later respawn from
                    // counting as a jump.
                    a.HasLastPos = false;
                    continue;
                }
                if (a.HasLastPos)
                {
                    float d = Vector3.Distance(pos, a.LastPos);
                    float impact = c.charMove != null ? c.charMove.impactMomentum.magnitude : 0f;
                    // Run speed is floored at 1. For example, gate 2, runSpeed 5, impact 4 and dt
                    // 0.1 allow 2 + (15 + 4) × 0.1 = 3.9 m.
                    float allow = gate + (Mathf.Max(1f, c.stats.runSpeed) * 3f + impact) * dt;
                    if (d > allow)
                    {
                        Telemetry.TeleportsDetected++;
                        Telemetry.LastTeleport = (c.characterName ?? c.name) + " jumped " + d.ToString("F1") + " m " + a.LastPos.ToString("F1") + " -> " + pos.ToString("F1");
                        if (C.SentinelLog.Value)
                        {
                            Log.Warn("Teleport sentinel: " + Telemetry.LastTeleport);
                        }
                    }
                }
                // Stored every tick whether or not a jump was flagged, so a single teleport is
                // counted only once.
                a.LastPos = pos;
                a.HasLastPos = true;
            }
        }
    }
}
