using UnityEngine;

namespace Falcon.World {
    public static class FloatingOriginExtensions {
        /// <summary>
        /// Adding TotalOffset turns a scene position into a world position. ToUnitySpace subtracts
        /// it, so the two undo each other.
        /// </summary>
        public static Vector3 ToWorldSpace(this Vector3 vector) {
            return vector + FloatingOrigin.TotalOffset;
        }

        public static Vector3 ToUnitySpace(this Vector3 vector) {
            return vector - FloatingOrigin.TotalOffset;
        }
    }

    /// <summary>
    ///     A tag that will prevent this object being moved by the floating origin script.
    /// </summary>
    public class FloatingOriginIgnore : MonoBehaviour {
        void OnEnable() {
            // The object is on the blacklist only while it is enabled.
            FloatingOrigin.Blacklist.Add(gameObject);
        }

        void OnDisable() {
            FloatingOrigin.Blacklist.Remove(gameObject);
        }
    }
}
