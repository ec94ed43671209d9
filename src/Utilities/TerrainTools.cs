using Falcon.Constants;
using UnityEngine;

namespace Falcon.Utilities
{
    /// <summary>
    /// Ground queries against colliders on the Terrain layer. Positions are in Unity (scene)
    /// space.
    /// </summary>
    public static class TerrainTools
    {
        /// <summary>
        /// Rays start this far above the queried point, so terrain above it is found as well.
        /// </summary>
        private const float RayStartHeight = 20000f;

        /// <summary>
        /// Height of the terrain under position's x and z, or 0 where there is no terrain.
        /// </summary>
        public static float GetTerrainHeightAtPosition(Vector3 position)
        {
            return GetTerrainIntersectionBelow(position, false, out Vector3 point, out _) ? point.y : 0f;
        }

        /// <summary>
        /// Height of position above the terrain under it (negative when below the surface).
        /// </summary>
        public static float GetHeightAboveTerrainAtPosition(Vector3 position)
        {
            return position.y - GetTerrainHeightAtPosition(position);
        }

        /// <summary>
        /// True when no terrain lies on the line from one point to the other and they are at most
        /// maxRange apart.
        /// </summary>
        public static bool HasLineOfSight(Vector3 from, Vector3 to, float maxRange)
        {
            if (Vector3.Distance(from, to) > maxRange)
            {
                return false;
            }
            return !Physics.Linecast(from, to, LayerIDs.Terrain.Mask);
        }

        /// <summary>
        /// Finds the terrain surface under position. With onlyBelow the ray starts at position
        /// itself, otherwise high above it. Gives the surface point and normal when found.
        /// </summary>
        public static bool GetTerrainIntersectionBelow(Vector3 position, bool onlyBelow, out Vector3 point, out Vector3 normal)
        {
            Vector3 origin = position;
            if (!onlyBelow)
            {
                origin.y = Mathf.Max(position.y, 0f) + RayStartHeight;
            }
            // Without onlyBelow the ray reaches as far below zero as it started above the point.
            float distance = onlyBelow ? RayStartHeight : origin.y + RayStartHeight;
            if (Physics.Raycast(origin, Vector3.down, out RaycastHit hit, distance, LayerIDs.Terrain.Mask))
            {
                point = hit.point;
                normal = hit.normal;
                return true;
            }
            point = position;
            normal = Vector3.up;
            return false;
        }
    }
}
