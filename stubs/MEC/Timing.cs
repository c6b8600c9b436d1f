// Stand-in for MEC's Timing and CoroutineHandle (More Effective Coroutines): a small working
// coroutine scheduler over IEnumerator<float>. Each part compiles this file in, on its own MEC
// enums. A coroutine yields the time to resume at on its segment's clock (WaitForSeconds), or
// float.NegativeInfinity (WaitForOneFrame) for the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    public struct CoroutineHandle
    {
        internal readonly int id;
        internal CoroutineHandle(int id) { this.id = id; }
        public bool IsValid { get { return id != 0; } }
    }

    public class Timing : MonoBehaviour
    {
        sealed class Routine
        {
            public IEnumerator<float> body;
            public Segment segment;
            public string tag;
            public int id;
            public float resumeAt = float.NegativeInfinity;
        }

        public const float WaitForOneFrame = float.NegativeInfinity;

        public float TimeBetweenSlowUpdateCalls = 1f / 7f;
        /// <summary>
        /// Never read in this stub, so no profiler samples are taken. In MEC this field sets how
        /// much detail the coroutine profiler samples carry.
        /// </summary>
        public DebugInfoType ProfilerDebugAmount;
        public bool AutoTriggerManualTimeframe = true;
        /// <summary>Gives the ManualTimeframe clock, from its last value.</summary>
        public Func<float, float> SetManualTimeframeTime;

        static Timing _instance;
        static int _nextId;
        readonly List<Routine> _routines = new List<Routine>();
        Segment _current = Segment.Invalid;
        float _slowTime, _nextSlow, _manualTime;

        public static Timing Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("Timing Controller");
                    _instance = go.AddComponent<Timing>();
                }
                return _instance;
            }
        }

        public int UpdateCoroutines { get { return Count(Segment.Update); } }
        public int SlowUpdateCoroutines { get { return Count(Segment.SlowUpdate); } }
        public int RealtimeUpdateCoroutines { get { return Count(Segment.RealtimeUpdate); } }
        public int ManualTimeframeCoroutines { get { return Count(Segment.ManualTimeframe); } }
        int Count(Segment s) { int n = 0; foreach (var r in _routines) if (r.segment == s) n++; return n; }

        /// <summary>The clock a segment's waits are measured on.</summary>
        float Clock(Segment s)
        {
            switch (s)
            {
                case Segment.RealtimeUpdate: return Time.realtimeSinceStartup;
                case Segment.SlowUpdate: return _slowTime;
                case Segment.ManualTimeframe: return _manualTime;
                default: return Time.time;
            }
        }

        /// <summary>Starts a coroutine; its first step runs at once.</summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment, string tag)
        {
            if (coroutine == null) return default(CoroutineHandle);
            var t = Instance;
            var r = new Routine { body = coroutine, segment = segment, tag = tag, id = ++_nextId };
            t._routines.Add(r);
            t.Step(r);
            return new CoroutineHandle(r.id);
        }

        /// <summary>Ends every coroutine with the tag; returns how many.</summary>
        public static int KillCoroutines(string tag)
        {
            if (_instance == null) return 0;
            return _instance._routines.RemoveAll(r => r.tag == tag);
        }

        public static bool IsRunning(CoroutineHandle handle)
        {
            if (_instance == null || !handle.IsValid) return false;
            foreach (var r in _instance._routines) if (r.id == handle.id) return true;
            return false;
        }

        /// <summary>The time to resume at, on the running segment's clock (Update's outside one).</summary>
        public static float WaitForSeconds(float waitTime)
        {
            var t = Instance;
            return t.Clock(t._current == Segment.Invalid ? Segment.Update : t._current) + (float.IsNaN(waitTime) ? 0f : waitTime);
        }

        void Step(Routine r)
        {
            var before = _current;
            _current = r.segment;
            try
            {
                if (r.body.MoveNext()) r.resumeAt = r.body.Current;
                else _routines.Remove(r);
            }
            catch (Exception e)
            {
                _routines.Remove(r);
                // A coroutine that throws is dropped, and the exception goes to the console. MEC
                // reports it through Unity's log instead.
                Console.WriteLine("[Error:MEC] Coroutine " + (r.tag ?? "#" + r.id) + " threw " + e);
            }
            finally { _current = before; }
        }

        void Run(Segment s)
        {
            float now = Clock(s);
            foreach (var r in _routines.ToArray())
                if (r.segment == s && r.resumeAt <= now && _routines.Contains(r)) Step(r);
        }

        /// <summary>
        /// End-of-frame coroutines run on the host's PlayerLoop.EndOfFrame event, not on a Unity
        /// end-of-frame wait as in MEC.
        /// </summary>
        void Awake() { PlayerLoop.EndOfFrame += OnEndOfFrame; }
        void OnDestroy()
        {
            PlayerLoop.EndOfFrame -= OnEndOfFrame;
            _routines.Clear();
            if (ReferenceEquals(_instance, this)) _instance = null;
        }

        void Update()
        {
            Run(Segment.Update);
            if (Time.realtimeSinceStartup >= _nextSlow)
            {
                _nextSlow = Time.realtimeSinceStartup + TimeBetweenSlowUpdateCalls;
                _slowTime = Time.time;
                Run(Segment.SlowUpdate);
            }
            Run(Segment.RealtimeUpdate);
            if (AutoTriggerManualTimeframe)
            {
                _manualTime = SetManualTimeframeTime != null ? SetManualTimeframeTime(_manualTime) : Time.time;
                Run(Segment.ManualTimeframe);
            }
        }
        void FixedUpdate() { Run(Segment.FixedUpdate); Run(Segment.LateFixedUpdate); }
        void LateUpdate() { Run(Segment.LateUpdate); }
        void OnEndOfFrame() { Run(Segment.EndOfFrame); }
    }
}
