using BepInEx.Logging;

namespace TorreNex
{
    /// <summary>
    /// Thin wrapper so call sites stay terse. Level gating here keeps the day-to-day log quiet
    /// without having to touch every call site.
    /// </summary>
    public static class Log
    {
        public static ManualLogSource Src;

        private static bool At(LogVerbosity level)
        {
            // Before the config entry is bound every level passes, so early messages still reach
            // the log. Relies on the enum ordering Errors below Normal below Verbose.
            return C.LogLevel == null || C.LogLevel.Value >= level;
        }

        // Info is gated at Normal, Verbose at Verbose; Warn/Error stay at Errors.
        public static void Info(string msg) { if (Src != null && At(LogVerbosity.Normal)) Src.LogInfo(msg); }
        /// <summary>
        /// Verbose messages go out at info severity; only the gating differs.
        /// </summary>
        public static void Verbose(string msg) { if (Src != null && At(LogVerbosity.Verbose)) Src.LogInfo(msg); }
        public static void Warn(string msg) { if (Src != null && At(LogVerbosity.Errors)) Src.LogWarning(msg); }
        public static void Error(string msg) { if (Src != null && At(LogVerbosity.Errors)) Src.LogError(msg); }

        public static void Ex(string where, System.Exception ex)
        {
            if (Src != null && At(LogVerbosity.Errors))
                Src.LogError(where + " threw " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
        }
    }
}
