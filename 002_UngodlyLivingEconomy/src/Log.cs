using System;
using BepInEx.Logging;

namespace UngodlyLivingEconomy
{
    /// <summary>
    /// Single, centralised logging facade. Every message is checked against the configured verbosity
    /// before the (potentially expensive) string is handed to the BepInEx logging pipeline. Nothing in
    /// this mod should ever call ManualLogSource directly. This is the off switch that makes the mod
    /// feel silent when the player wants silence.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// While Src is null, every call below is a silent no-op.
        /// </summary>
        public static ManualLogSource Src;

        /// <summary>
        /// When the LogLevel entry is not bound yet (null), every message passes, so nothing logged
        /// during startup is lost. Otherwise a higher configured verbosity lets more levels
        /// through.
        /// </summary>
        private static bool At(LogVerbosity level)
        {
            if (C.LogLevel == null)
            {
                return true;
            }

            return C.LogLevel.Value >= level;
        }

        public static void Info(string msg)
        {
            if (Src != null && At(LogVerbosity.Normal))
            {
                Src.LogInfo(msg);
            }
        }

        public static void Verbose(string msg)
        {
            if (Src != null && At(LogVerbosity.Verbose))
            {
                Src.LogInfo(msg);
            }
        }

        public static void Warn(string msg)
        {
            if (Src != null && At(LogVerbosity.Errors))
            {
                Src.LogWarning(msg);
            }
        }

        public static void Error(string msg)
        {
            if (Src != null && At(LogVerbosity.Errors))
            {
                Src.LogError(msg);
            }
        }

        /// <summary>
        /// Goes out at Errors verbosity with the exception type, message and stack trace in one
        /// entry, so a single line identifies the loop that threw.
        /// </summary>
        public static void Ex(string where, Exception ex)
        {
            if (Src != null && At(LogVerbosity.Errors))
            {
                Src.LogError(where + " threw " + ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace);
            }
        }
    }
}
