/*
 * Filters messages by C.LogLevel before passing them to the BepInEx log source. Nothing is written
 * until Src is assigned, and if the level setting is null every message passes.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace UngodlyReignfallAI
{
    public static class Log
    {
        public static ManualLogSource Src;

        /// <summary>
        /// Keyed by the source string; holds the realtime at which that source last logged an
        /// exception.
        /// </summary>
        private static readonly Dictionary<string, float> _lastEx = new Dictionary<string, float>();

        private static bool At(LogVerbosity level)
        {
            // A higher configured level lets more through; Warn and Error share the Errors
            // threshold.
            return C.LogLevel == null || (int)C.LogLevel.Value >= (int)level;
        }

        public static void Info(string msg)
        {
            if (Src != null && At(LogVerbosity.Normal)) Src.LogInfo(msg);
        }

        public static void Verbose(string msg)
        {
            if (Src != null && At(LogVerbosity.Verbose)) Src.LogInfo(msg);
        }

        public static void Warn(string msg)
        {
            if (Src != null && At(LogVerbosity.Errors)) Src.LogWarning(msg);
        }

        public static void Error(string msg)
        {
            if (Src != null && At(LogVerbosity.Errors)) Src.LogError(msg);
        }

        // A caught exception is logged at most once per source every five seconds,
        // with its chain of inner exceptions and the stack. Telemetry.Exceptions
        // counts the ones that were logged.
        public static void Ex(string where, Exception ex)
        {
            if (Src == null || !At(LogVerbosity.Errors)) return;
            float now = Time.realtimeSinceStartup;
            float last;
            // Example: a source that logs at 10.0 is skipped at 12.0 and logs again at 15.0. A
            // skipped exception neither updates the time nor counts.
            if (_lastEx.TryGetValue(where, out last) && now - last < 5f) return;
            _lastEx[where] = now;
            Telemetry.Exceptions++;
            string chain = string.Empty;
            for (Exception e = ex; e != null; e = e.InnerException)
                chain += (chain.Length > 0 ? "\n  caused by " : string.Empty) + e.GetType().Name + ": " + e.Message;
            Src.LogError(where + " threw " + chain + "\n" + ex.StackTrace);
        }
    }
}
