// Stand-in for UnityEngine.AI's NavMeshAgent and NavMeshObstacle: agents drive straight to their destination over the stand-in ground.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    /// <summary>
    /// The fields are only stored and no code here reads them. Obstacles therefore neither carve
    /// the ground nor block agents, unlike in Unity.
    /// </summary>
    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape = NavMeshObstacleShape.Box;
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public float radius = 0.5f;
        public float height = 1f;
        public bool carving;
        public bool carveOnlyStationary = true;
        public float carvingMoveThreshold = 0.1f;
        public float carvingTimeToStationary = 0.5f;
        public Vector3 velocity;
    }

    public class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        public float speed = 3.5f;
        public float acceleration = 8f;
        /// <summary>Degrees per second, used when the agent turns its transform.</summary>
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public float height = 2f;
        public float baseOffset;
        public bool autoBraking = true;
        public bool autoRepath = true;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool updateUpAxis = true;
        public int avoidancePriority = 50;
        public int areaMask = NavMesh.AllAreas;
        public ObstacleAvoidanceType obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

        bool placed, moving;
        bool stopped;
        Vector3 simPosition, vel, desired, dest, lastWritten;
        float[] areaCosts = new float[32];
        NavMeshPath currentPath = new NavMeshPath();

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init() { PlayerLoopHost.AfterUpdate += UpdateAll; }

        protected internal override void OnComponentCreated()
        {
            if (!agents.Contains(this)) agents.Add(this);
            currentPath = new NavMeshPath();
            areaCosts = (float[])areaCosts.Clone();
            placed = moving = false;
        }
        protected internal override void OnComponentDestroyed() { agents.Remove(this); }

        public bool isOnNavMesh { get { EnsurePlaced(); return placed; } }
        public Vector3 velocity { get => vel; set => vel = value; }
        public Vector3 desiredVelocity => desired;
        public Vector3 nextPosition
        {
            get { EnsurePlaced(); return simPosition; }
            set
            {
                if (NavMesh.SamplePosition(value, out NavMeshHit hit, Mathf.Max(height, 5f), areaMask)) simPosition = hit.position;
                if (updatePosition) WriteTransform();
            }
        }
        public Vector3 destination
        {
            get => moving ? dest : simPosition;
            set => SetDestination(value);
        }
        public bool hasPath => moving;
        /// <summary>
        /// Both are fixed at false because SetDestination here finishes at once. Unity computes
        /// paths asynchronously and can report a pending or stale path.
        /// </summary>
        public bool pathPending => false;
        public bool isPathStale => false;
        public NavMeshPathStatus pathStatus => moving ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        public NavMeshPath path { get { UpdatePath(); return currentPath; } set => currentPath = value; }
        public float remainingDistance => moving ? Vector3.Distance(simPosition, dest) : 0f;
        public bool isStopped { get => stopped; set => stopped = value; }

        /// <summary>
        /// Costs here never change how an agent moves, because it drives straight to its
        /// destination. In Unity they weight the path search.
        /// </summary>
        public float GetAreaCost(int areaIndex) => areaIndex >= 0 && areaIndex < 32 && areaCosts[areaIndex] > 0f ? areaCosts[areaIndex] : NavMesh.GetAreaCost(areaIndex);
        public void SetAreaCost(int areaIndex, float areaCost) { if (areaIndex >= 0 && areaIndex < 32) areaCosts[areaIndex] = areaCost; }

        /// <summary>Places the agent on the ground the first time it is asked, as Unity does when an agent is enabled near the navmesh.</summary>
        void EnsurePlaced()
        {
            if (placed) return;
            Place(transform.position - Vector3.up * baseOffset);
        }

        bool Place(Vector3 at)
        {
            if (!NavMesh.SamplePosition(at, out NavMeshHit hit, Mathf.Max(height, 5f), areaMask)) return false;
            simPosition = hit.position;
            placed = true;
            if (updatePosition) WriteTransform();
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            if (!Place(newPosition)) return false;
            moving = false;
            vel = desired = Vector3.zero;
            return true;
        }

        public bool SetDestination(Vector3 target)
        {
            EnsurePlaced();
            if (!placed || !NavMesh.SamplePosition(target, out NavMeshHit hit, float.PositiveInfinity, areaMask)) return false;
            dest = hit.position;
            moving = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(nextPosition, targetPosition, areaMask, path);
        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) return false;
            return SetDestination(path.m_Corners[path.m_Corners.Length - 1]);
        }
        public void ResetPath() { moving = false; }
        public void Stop() { stopped = true; }
        public void Resume() { stopped = false; }
        public void Move(Vector3 offset) { nextPosition = simPosition + offset; }

        /// <summary>
        /// Traces the path up to maxDistance while it stays in areaMask; true when the trace ends early (the mask is left or the path ends).
        /// </summary>
        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit)
        {
            EnsurePlaced();
            bool inMask = (areaMask & (1 << NavMesh.WalkableArea)) != 0;
            float left = inMask ? remainingDistance : 0f;
            float along = Mathf.Min(left, maxDistance);
            Vector3 dir = moving ? (dest - simPosition).normalized : Vector3.zero;
            hit = new NavMeshHit { position = simPosition + dir * along, normal = Vector3.up, distance = along, mask = 1 << NavMesh.WalkableArea, hit = left < maxDistance };
            return left < maxDistance;
        }

        void UpdatePath()
        {
            currentPath.m_Corners = moving ? new[] { simPosition, dest } : new Vector3[0];
            currentPath.status = moving ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        }

        void WriteTransform()
        {
            transform.position = simPosition + Vector3.up * baseOffset;
            lastWritten = transform.position;
        }

        static void UpdateAll()
        {
            float dt = Time.deltaTime;
            foreach (NavMeshAgent a in agents.ToArray())
                if (a != null && a.isActiveAndEnabled) a.Tick(dt);
        }

        /// <summary>Steers the velocity towards the destination (braking to stop there) within the acceleration, then moves.</summary>
        void Tick(float dt)
        {
            // A transform moved by a script takes the agent along.
            if (placed && updatePosition && (transform.position - lastWritten).sqrMagnitude > 1e-6f)
                Place(transform.position - Vector3.up * baseOffset);
            EnsurePlaced();
            if (!placed || dt <= 0f) return;
            desired = Vector3.zero;
            // Steering looks only at the destination: radius, avoidancePriority and
            // obstacleAvoidanceType are never read. Agents therefore pass through each other and
            // through obstacles, unlike with Unity's local avoidance.
            if (moving && !stopped)
            {
                Vector3 to = dest - simPosition;
                float dist = to.magnitude, room = dist - stoppingDistance;
                if (room > 1e-3f)
                {
                    float s = autoBraking ? Mathf.Min(speed, Mathf.Sqrt(2f * acceleration * room)) : speed;
                    desired = to / dist * s;
                }
            }
            vel = Vector3.MoveTowards(vel, desired, acceleration * dt);
            if (vel.sqrMagnitude > 0f)
            {
                Vector3 step = vel * dt;
                if (moving && step.magnitude >= Vector3.Distance(simPosition, dest))
                {
                    simPosition = dest;
                    vel = desired = Vector3.zero;
                }
                else
                {
                    Vector3 p = simPosition + step;
                    simPosition = NavMesh.SamplePosition(p, out NavMeshHit hit, Mathf.Max(height, 5f), areaMask) ? hit.position : p;
                }
            }
            if (updatePosition) WriteTransform();
            Vector3 flat = new Vector3(vel.x, 0f, vel.z);
            if (updateRotation && flat.sqrMagnitude > 1e-4f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat, Vector3.up), angularSpeed * dt);
        }
    }
}
