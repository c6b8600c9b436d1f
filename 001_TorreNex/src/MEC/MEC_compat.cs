/*
 * Declares the MEC timing segment and debug-info enumerations inside the MEC namespace.
 */
using MEC;

namespace MEC
{
    public enum Segment { Invalid = -1, Update, LateUpdate, SlowUpdate, RealtimeUpdate, EndOfFrame, FixedUpdate, LateFixedUpdate, ManualTimeframe }
    public enum DebugInfoType { None, SeperateCoroutines, SeparateTags }
}
