// Stand-in for Unity's UnityEngine.AI navigation (engine not available): no baked mesh, every point is walkable;
// paths are the straight line from start to end and NavMeshAgent walks it at its speed each frame.
using System;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct NavMeshHit
    {
        public Vector3 position;
        public bool hit;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        static readonly string[] areas = { "Walkable", "Not Walkable", "Jump" };

        public static int GetAreaFromName(string areaName) => Array.IndexOf(areas, areaName);

        /// <summary>
        /// Reports a hit at the source point whatever maxDistance and areaMask are; Unity gives the
        /// nearest mesh point, and false if none is within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        bool hasPath;
        Vector3 destination;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public Vector3 velocity { get; set; }
        /// <summary>
        /// Always false here; Unity's is true while a requested path is still being computed.
        /// </summary>
        public bool pathPending => false;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            hasPath = true;
            return true;
        }

        public void ResetPath() { hasPath = false; velocity = Vector3.zero; }

        // Called each frame by the engine stand-in's Update pass while enabled.
        void Update()
        {
            float dt = Time.deltaTime;
            if (!hasPath || dt <= 0f) return;
            Vector3 from = transform.position;
            if (Vector3.Distance(from, destination) <= stoppingDistance) { velocity = Vector3.zero; return; }
            Vector3 to = Vector3.MoveTowards(from, destination, speed * dt);
            Vector3 left = destination - to;
            if (left.magnitude < stoppingDistance) to = destination - left.normalized * stoppingDistance;
            transform.position = to;
            velocity = (to - from) / dt;
        }
    }
}
