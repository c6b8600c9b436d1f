using UnityEngine;

namespace UngodlyReignfallAI
{
    // Layer masks are resolved by name at first use and cached.
    public static class Masks
    {
        /// <summary>
        /// int.MinValue marks "not resolved yet"; a missing layer resolves to 0 and stays cached.
        /// </summary>
        private static int _obstacle = int.MinValue;
        public static int Obstacle
        {
            get { if (_obstacle == int.MinValue) _obstacle = LayerMask.GetMask("Obstacle"); return _obstacle; }
        }
    }
}
