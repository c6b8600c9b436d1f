// Stand-in for Unity's navigation (UnityEngine.AI): a flat walkable world with round holes carved by
// NavMeshObstacles (Carving.cs). A sample finds the nearest point outside the holes, a path is
// straight and ends partial where it meets a hole, and an enabled agent on the mesh walks its path
// at its speed each frame.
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
            Vector3 p = NavMeshObstacle.PushOut(sourcePosition);
            float d = Vector3.Distance(p, sourcePosition);
            hit = new NavMeshHit { position = p, normal = Vector3.up, distance = d, mask = 1, hit = d <= maxDistance };
            return hit.hit;
        }

        /// <summary>No path from off the mesh; a straight line, partial up to the first hole it meets.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (NavMeshObstacle.Inside(sourcePosition)) { path.ClearCorners(); return false; }
            NavMeshHit hit;
            bool blocked = Raycast(sourcePosition, targetPosition, out hit, areaMask);
            path.corners = new[] { sourcePosition, blocked ? hit.position : targetPosition };
            path.status = blocked ? NavMeshPathStatus.PathPartial : NavMeshPathStatus.PathComplete;
            return true;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path) { return CalculatePath(sourcePosition, targetPosition, filter.areaMask, path); }

        /// <summary>True when the straight line meets a hole; hit is where the walkable ground ends.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            float t = NavMeshObstacle.FirstHit(sourcePosition, targetPosition);
            // A hit stops a little short of the hole's edge, on the walkable side.
            Vector3 d = targetPosition - sourcePosition;
            Vector3 at = t < 1f ? sourcePosition + d * Mathf.Max(0f, t - 0.05f / Mathf.Max(d.magnitude, 1e-4f)) : targetPosition;
            hit = new NavMeshHit { position = at, normal = Vector3.up, distance = Vector3.Distance(sourcePosition, at), mask = 1, hit = t < 1f };
            return hit.hit;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, stoppingDistance, radius = 0.5f, height = 2f;
        public bool updatePosition = true, updateRotation = true, isStopped;
        public int areaMask = NavMesh.AllAreas, avoidancePriority = 50, agentTypeID;
        readonly float[] _costs = NavMeshQueryFilter.DefaultCosts();
        public float GetAreaCost(int area) { return _costs[area]; }
        public void SetAreaCost(int area, float cost) { _costs[area] = cost; }
        public Vector3 velocity;
        public NavMeshPath path = new NavMeshPath();
        Vector3 _destination;
        bool _hasPath;

        public bool isOnNavMesh { get { return isActiveAndEnabled && !NavMeshObstacle.Inside(transform.position); } }
        public bool pathPending { get { return false; } }
        public bool hasPath { get { return _hasPath; } }
        public NavMeshPathStatus pathStatus { get { return _hasPath ? path.status : NavMeshPathStatus.PathInvalid; } }
        Vector3 End { get { return path.corners.Length > 0 ? path.corners[path.corners.Length - 1] : _destination; } }
        public float remainingDistance { get { return _hasPath ? Vector3.Distance(transform.position, End) : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            _destination = target;
            _hasPath = NavMesh.CalculatePath(transform.position, target, areaMask, path);
            return _hasPath;
        }
        public void ResetPath() { _hasPath = false; velocity = Vector3.zero; path.ClearCorners(); }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; ResetPath(); return true; }

        void Update()
        {
            // The path is found again each frame, so a hole carved meanwhile stops the agent at its edge.
            if (_hasPath) SetDestination(_destination);
            if (!_hasPath || isStopped) { velocity = Vector3.zero; return; }
            Vector3 to = End - transform.position;
            float step = speed * Time.deltaTime;
            if (to.magnitude <= Mathf.Max(step, stoppingDistance))
            {
                if (to.magnitude <= step) transform.position = End;
                velocity = Vector3.zero;
                return;
            }
            velocity = to.normalized * speed;
            if (updatePosition) transform.position += to.normalized * step;
            if (updateRotation) transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
        }
    }
}
