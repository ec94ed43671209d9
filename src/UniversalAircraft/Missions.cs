using System.Collections.Generic;
using Falcon.World;
using UnityEngine;

namespace Falcon.UniversalAircraft
{
    /// <summary>
    /// Base of the flight missions: where the lead of the flight steers when it is not fighting.
    /// </summary>
    public abstract class MissionBase
    {
        /// <summary>The kind of mission.</summary>
        public abstract MissionType Type { get; }
        /// <summary>The flight flying the mission.</summary>
        public UniFlight Flight { get; private set; }

        /// <summary>Called when the flight starts the mission.</summary>
        public virtual void Start(UniFlight flight)
        {
            Flight = flight;
        }

        /// <summary>The point (Unity space) the lead should fly toward now.</summary>
        public abstract Vector3 GetSteerPoint(UniAircraft lead);

        /// <summary>Turns a world-space altitude into a Unity-space height.</summary>
        protected static float ToUnityHeight(float worldAltitude)
        {
            return worldAltitude - FloatingOrigin.TotalOffset.y;
        }
    }

    /// <summary>
    /// Flies straight ahead on the heading at mission start, at the given altitude (metres).
    /// </summary>
    public class MissionIdle : MissionBase
    {
        private readonly float altitude;
        private Vector3 heading = Vector3.forward;

        /// <summary>Holds the given altitude in metres.</summary>
        public MissionIdle(float altitude)
        {
            this.altitude = altitude;
        }

        /// <inheritdoc/>
        public override MissionType Type => MissionType.Idle;

        /// <inheritdoc/>
        public override void Start(UniFlight flight)
        {
            base.Start(flight);
            Vector3 forward = flight.Lead.transform.forward;
            forward.y = 0f;
            heading = forward.sqrMagnitude > 0.001f ? forward.normalized : Vector3.forward;
        }

        /// <inheritdoc/>
        public override Vector3 GetSteerPoint(UniAircraft lead)
        {
            Vector3 point = lead.transform.position + heading * 3000f;
            point.y = ToUnityHeight(altitude);
            return point;
        }
    }

    /// <summary>
    /// Flies a list of waypoints in order and starts again from the first.
    /// </summary>
    public class MissionFlyPath : MissionBase
    {
        private const float ReachedDistance = 1000f;
        private readonly List<Transform> path;
        private int waypointIndex;

        /// <summary>Flies the given waypoints.</summary>
        public MissionFlyPath(List<Transform> path)
        {
            this.path = path ?? new List<Transform>();
        }

        /// <inheritdoc/>
        public override MissionType Type => MissionType.FlyPath;

        /// <inheritdoc/>
        public override void Start(UniFlight flight)
        {
            base.Start(flight);
            // The nearest waypoint ahead is the first to fly to.
            float best = float.MaxValue;
            for (int i = 0; i < path.Count; i++)
            {
                if (path[i] == null)
                {
                    continue;
                }

                Vector3 toPoint = path[i].position - flight.Lead.transform.position;
                float score = toPoint.magnitude - Vector3.Dot(toPoint.normalized, flight.Lead.transform.forward) * 2000f;
                if (score < best)
                {
                    best = score;
                    waypointIndex = i;
                }
            }
        }

        /// <inheritdoc/>
        public override Vector3 GetSteerPoint(UniAircraft lead)
        {
            if (path.Count == 0 || path[waypointIndex] == null)
            {
                return lead.transform.position + lead.transform.forward * 3000f;
            }

            Vector3 toPoint = path[waypointIndex].position - lead.transform.position;
            toPoint.y = 0f;
            if (toPoint.magnitude < ReachedDistance)
            {
                waypointIndex = (waypointIndex + 1) % path.Count;
            }

            return path[waypointIndex].position;
        }

        /// <summary>
        /// Creates a ring of eight waypoint transforms of the given radius around center, children
        /// of a new root object of the given name, in clockwise order seen from above.
        /// </summary>
        public static (GameObject, List<Transform>) CreateOrbitPath(Vector3 center, float radius, string name)
        {
            GameObject root = new GameObject(name);
            root.transform.position = center;
            List<Transform> points = new List<Transform>();
            for (int i = 0; i < 8; i++)
            {
                float angle = i * Mathf.PI / 4f;
                Transform point = new GameObject("Waypoint " + i).transform;
                point.SetParent(root.transform, false);
                point.localPosition = new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * radius;
                points.Add(point);
            }

            return (root, points);
        }
    }

    /// <summary>
    /// Orbits a 6 km circle around where the flight starts the mission, at the given altitude, and
    /// engages every enemy its rules allow.
    /// </summary>
    public class MissionCombatAirPatrol : MissionBase
    {
        private const float Radius = 6000f;
        private readonly float altitude;
        private Vector3 worldCenter;

        /// <summary>Patrols at the given altitude in metres.</summary>
        public MissionCombatAirPatrol(float altitude)
        {
            this.altitude = altitude;
        }

        /// <inheritdoc/>
        public override MissionType Type => MissionType.CombatAirPatrol;

        /// <inheritdoc/>
        public override void Start(UniFlight flight)
        {
            base.Start(flight);
            worldCenter = flight.Lead.transform.position.ToWorldSpace();
        }

        /// <inheritdoc/>
        public override Vector3 GetSteerPoint(UniAircraft lead)
        {
            Vector3 center = worldCenter.ToUnitySpace();
            Vector3 fromCenter = lead.transform.position - center;
            fromCenter.y = 0f;
            if (fromCenter.sqrMagnitude < 1f)
            {
                fromCenter = Vector3.forward;
            }

            // The point 30 degrees further round the circle, clockwise seen from above.
            Vector3 ahead = Quaternion.AngleAxis(30f, Vector3.up) * fromCenter.normalized * Radius;
            Vector3 point = center + ahead;
            point.y = ToUnityHeight(altitude);
            return point;
        }
    }
}
