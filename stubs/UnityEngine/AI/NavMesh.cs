// Stand-in for UnityEngine.AI's NavMesh, NavMeshHit, NavMeshPath and enums: the whole ground (Terrain-layer colliders, else y = 0) is walkable.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }
    public enum NavMeshObstacleShape { Capsule, Box }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Math.Min(results.Length, m_Corners.Length);
            Array.Copy(m_Corners, results, n);
            return n;
        }
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Area of every point of the stand-in ground.</summary>
        internal const int WalkableArea = 0;
        // Unity's three built-in areas, then the project's own (src/Constants/UnityNavMeshLayer.cs).
        static readonly string[] areaNames = { "Walkable", "Not Walkable", "Jump", "Road", "Airfield" };
        static readonly float[] areaCosts = { 1f, 1f, 2f, 1f, 1f };

        public static int GetAreaFromName(string areaName) => Array.IndexOf(areaNames, areaName);
        public static float GetAreaCost(int areaIndex) => areaIndex >= 0 && areaIndex < areaCosts.Length ? areaCosts[areaIndex] : 1f;
        public static void SetAreaCost(int areaIndex, float cost) { if (areaIndex >= 0 && areaIndex < areaCosts.Length) areaCosts[areaIndex] = cost; }

        static bool WalkableIn(int areaMask) => (areaMask & (1 << WalkableArea)) != 0;

        /// <summary>Ground tops under (x, z): surface heights of enabled Terrain-layer colliders; the plane y = 0 when there are none.</summary>
        internal static List<float> GroundHeights(Vector3 p, out bool anyTerrain)
        {
            var heights = new List<float>();
            int terrain = LayerMask.NameToLayer("Terrain");
            anyTerrain = false;
            foreach (Collider c in PhysicsWorld.LiveColliders())
            {
                if (c.isTrigger || terrain < 0 || c.gameObject.layer != terrain) continue;
                anyTerrain = true;
                Bounds b = c.bounds;
                if (c.Raycast(new Ray(new Vector3(p.x, b.max.y + 1f, p.z), Vector3.down), out RaycastHit hit, b.size.y + 2f))
                    heights.Add(hit.point.y);
            }
            if (!anyTerrain) heights.Add(0f);
            return heights;
        }

        static bool Project(Vector3 p, out Vector3 ground)
        {
            ground = p;
            float best = float.PositiveInfinity;
            foreach (float h in GroundHeights(p, out _))
                if (Math.Abs(h - p.y) < best) { best = Math.Abs(h - p.y); ground = new Vector3(p.x, h, p.z); }
            return !float.IsPositiveInfinity(best);
        }

        static NavMeshHit Hit(Vector3 from, Vector3 at) =>
            new NavMeshHit { position = at, normal = Vector3.up, distance = Vector3.Distance(from, at), mask = 1 << WalkableArea, hit = true };

        /// <summary>The ground point nearest to sourcePosition (straight above or below it) within maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = Vector3.positiveInfinity, normal = Vector3.zero, distance = float.PositiveInfinity };
            // Only the point straight above or below the source is tried. Unity takes the nearest
            // navmesh point in any direction within maxDistance, so a source beside a Terrain
            // collider's edge can fail here and succeed in Unity.
            if (!WalkableIn(areaMask) || !Project(sourcePosition, out Vector3 g) || Vector3.Distance(g, sourcePosition) > maxDistance) return false;
            hit = Hit(sourcePosition, g);
            return true;
        }

        /// <summary>The nearest border of the ground: the nearest edge of a Terrain collider's top; the open plane has none, so its ground point is given.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = Vector3.positiveInfinity, distance = float.PositiveInfinity };
            if (!WalkableIn(areaMask)) return false;
            GroundHeights(sourcePosition, out bool anyTerrain);
            if (!anyTerrain)
            {
                hit = Hit(sourcePosition, new Vector3(sourcePosition.x, 0f, sourcePosition.z));
                return true;
            }
            int terrain = LayerMask.NameToLayer("Terrain");
            bool found = false;
            foreach (Collider c in PhysicsWorld.LiveColliders())
            {
                if (c.isTrigger || c.gameObject.layer != terrain) continue;
                Bounds b = c.bounds;
                Vector3 q = new Vector3(Mathf.Clamp(sourcePosition.x, b.min.x, b.max.x), 0f, Mathf.Clamp(sourcePosition.z, b.min.z, b.max.z));
                // From inside the rectangle, go out to its nearest side.
                float[] gaps = { q.x - b.min.x, b.max.x - q.x, q.z - b.min.z, b.max.z - q.z };
                int side = Array.IndexOf(gaps, Mathf.Min(gaps));
                if (side == 0) q.x = b.min.x; else if (side == 1) q.x = b.max.x; else if (side == 2) q.z = b.min.z; else q.z = b.max.z;
                q.y = b.max.y;
                if (c.Raycast(new Ray(q + Vector3.up, Vector3.down), out RaycastHit top, b.size.y + 2f)) q.y = top.point.y;
                float d = Vector3.Distance(sourcePosition, q);
                if (d < hit.distance) { hit = Hit(sourcePosition, q); found = true; }
            }
            return found;
        }

        /// <summary>A straight path between the ground points of source and target.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            if (!WalkableIn(areaMask) || !Project(sourcePosition, out Vector3 a) || !Project(targetPosition, out Vector3 b)) return false;
            // Area costs and obstacles neither bend nor weight this path, unlike Unity's search,
            // and it is never PathPartial.
            path.m_Corners = new[] { a, b };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }
}
