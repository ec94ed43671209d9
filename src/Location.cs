/*
 * Serializable XYZ value that converts implicitly to and from Vector3, so it can be passed
 * wherever a vector is expected; Distance relies on that conversion to reuse Vector3.Distance.
 */
using UnityEngine;

namespace Falcon {
    [System.Serializable]
    public struct Location {
        public float X;

        public float Y;

        public float Z;

        public Location(float x, float y, float z) {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Location(Vector3 vector) {
            this.X = vector.x;
            this.Y = vector.y;
            this.Z = vector.z;
        }

        /// <summary>
        /// Both conversions copy the three components one to one.
        /// </summary>
        public static implicit operator Vector3(Location l) {
            return new Vector3(l.X, l.Y, l.Z);
        }

        public static implicit operator Location(Vector3 v) {
            return new Location(v);
        }

        public static float Distance(Location a, Location b) {
            return Vector3.Distance(a, b);
        }
    }
}
