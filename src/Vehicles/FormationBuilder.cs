using UnityEngine;

namespace Falcon.Vehicles
{
    /// <summary>
    /// Local offsets of vehicles in a group line and of groups in a formation box, in the
    /// leader's frame (x right, z forward).
    /// </summary>
    public static class FormationBuilder
    {
        /// <summary>
        /// Slot 0 is the leader at the origin; later slots alternate right and left of it, one
        /// separation apart: 1 → +1, 2 → -1, 3 → +2...
        /// </summary>
        public static Vector3 GetOffsetLine(int index, float separation)
        {
            int step = (index + 1) / 2;
            float side = index % 2 == 1 ? 1f : -1f;
            return new Vector3(side * step * separation, 0f, 0f);
        }

        /// <summary>
        /// Width a line of count vehicles takes, one separation per vehicle.
        /// </summary>
        public static float GetLineWidth(float separation, int count)
        {
            return separation * Mathf.Max(count, 1);
        }

        /// <summary>
        /// Group slot in a box three wide: the lead group at the origin, the next two to its left
        /// and right, further rows one width behind.
        /// </summary>
        public static Vector3 GetOffset3WideBox(int index, float width)
        {
            int column = index % 3;
            int row = index / 3;
            float x = column == 0 ? 0f : (column == 1 ? -width : width);
            return new Vector3(x, 0f, -row * width);
        }
    }
}
