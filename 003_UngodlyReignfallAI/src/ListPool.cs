using System.Collections.Generic;

namespace UngodlyReignfallAI
{
    /// <summary>
    /// Pooled scratch lists, reused so the frame budget is not spent in the garbage collector.
    /// </summary>
    public static class ListPool<T>
    {
        private static readonly Stack<List<T>> _free = new Stack<List<T>>();

        public static List<T> Get()
        {
            // New lists start with room for 32 items.
            return _free.Count > 0 ? _free.Pop() : new List<T>(32);
        }

        public static void Release(List<T> list)
        {
            if (list == null) return;
            list.Clear();
            // At most 64 lists are kept; extras go to the collector. A released list is cleared
            // and must not be used again by the caller.
            if (_free.Count < 64) _free.Push(list);
        }
    }
}
