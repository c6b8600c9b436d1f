// Stand-in for Unity's colliders and their bounds (UnityEngine): an axis-aligned box around the
// object, no physics.
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    }

    public class Collider : Component
    {
        public Vector3 center, size = Vector3.one;
        public bool enabled = true;
        public Bounds bounds { get { return new Bounds(transform.position + center, size); } }
    }
}
