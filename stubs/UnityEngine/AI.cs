// Stand-in for Unity's navigation (UnityEngine.AI): a flat walkable world. A sample finds the
// point itself, a path is straight and complete, and an enabled agent walks to its destination at
// its speed each frame.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position, normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = System.Math.Min(results.Length, corners.Length);
            for (int i = 0; i < n; i++) results[i] = corners[i];
            return n;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        /// <summary>Nothing blocks a straight line on the flat world.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.up, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1 };
            return false;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance, radius = 0.5f, height = 2f, baseOffset;
        public bool updatePosition = true, updateRotation = true, autoBraking = true, autoRepath = true, isStopped;
        public int areaMask = NavMesh.AllAreas, avoidancePriority = 50;
        public Vector3 velocity;
        public NavMeshPath path = new NavMeshPath();
        Vector3 _destination;
        bool _hasPath;

        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool pathPending { get { return false; } }
        public bool hasPath { get { return _hasPath; } }
        public NavMeshPathStatus pathStatus { get { return _hasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid; } }
        public Vector3 destination { get { return _destination; } set { SetDestination(value); } }
        public Vector3 nextPosition { get { return transform.position; } set { transform.position = value; } }
        public Vector3 steeringTarget { get { return _destination; } }
        public float remainingDistance { get { return _hasPath ? Vector3.Distance(transform.position, _destination) : 0f; } }
        public Vector3 desiredVelocity { get { return _hasPath ? (_destination - transform.position).normalized * speed : Vector3.zero; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            _destination = target;
            _hasPath = true;
            NavMesh.CalculatePath(transform.position, target, areaMask, path);
            return true;
        }
        public bool SetPath(NavMeshPath p)
        {
            if (p == null || p.corners.Length == 0) return false;
            return SetDestination(p.corners[p.corners.Length - 1]);
        }
        public bool CalculatePath(Vector3 target, NavMeshPath p) { return NavMesh.CalculatePath(transform.position, target, areaMask, p); }
        public void ResetPath() { _hasPath = false; velocity = Vector3.zero; path.ClearCorners(); }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; ResetPath(); return true; }
        public void Move(Vector3 offset) { transform.position += offset; }

        void Update()
        {
            if (!_hasPath || isStopped) { velocity = Vector3.zero; return; }
            Vector3 to = _destination - transform.position;
            float step = speed * Time.deltaTime;
            if (to.magnitude <= Mathf.Max(step, stoppingDistance))
            {
                if (to.magnitude <= step) transform.position = _destination;
                velocity = Vector3.zero;
                return;
            }
            velocity = to.normalized * speed;
            if (updatePosition) transform.position += to.normalized * step;
            if (updateRotation) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
        }
    }
}
