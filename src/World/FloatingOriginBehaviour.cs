using System;
using System.Collections.Generic;
using UnityEngine;

namespace Falcon.World
{
    /// <summary>
    /// Keeps the scene near the origin for float precision: when ReferenceObject gets farther than
    /// Threshold from the origin horizontally, every root object (except those on the Blacklist)
    /// is moved back by the reference's horizontal position and TotalOffset remembers the shift,
    /// so that world position = scene position + TotalOffset. Heights are never shifted, so scene
    /// y stays the altitude.
    /// </summary>
    public class FloatingOrigin : MonoBehaviour
    {
        /// <summary>
        /// Horizontal distance from the origin in metres past which the world is shifted.
        /// </summary>
        public float Threshold = 2000f;

        /// <summary>
        /// The object kept near the origin, usually the player's aircraft. Null stops shifting.
        /// </summary>
        public Transform ReferenceObject { get; set; }

        /// <summary>
        /// The last enabled FloatingOrigin.
        /// </summary>
        public static FloatingOrigin Instance { get; private set; }

        /// <summary>
        /// Sum of all shifts: world position = scene position + TotalOffset.
        /// </summary>
        public static Vector3 TotalOffset { get; private set; }

        /// <summary>
        /// Root objects that shifts leave where they are.
        /// </summary>
        public static HashSet<GameObject> Blacklist { get; } = new HashSet<GameObject>();

        /// <summary>
        /// Raised once the root objects have moved. The argument is the vector that was added to
        /// every scene position.
        /// </summary>
        public static event Action<Vector3> OnOriginShiftStart;

        /// <summary>
        /// Raised after OnOriginShiftStart, with the same vector.
        /// </summary>
        public static event Action<Vector3> OnOriginShiftFinished;

        private void OnEnable()
        {
            Instance = this;
        }

        private void OnDisable()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void LateUpdate()
        {
            if (ReferenceObject == null)
            {
                return;
            }
            Vector3 position = ReferenceObject.position;
            position.y = 0f;
            if (position.sqrMagnitude > Threshold * Threshold)
            {
                ShiftOrigin(-position);
            }
        }

        /// <summary>
        /// Moves everything back so that TotalOffset becomes zero and scene positions equal world
        /// positions again.
        /// </summary>
        public void ResetOrigin()
        {
            if (TotalOffset != Vector3.zero)
            {
                ShiftOrigin(TotalOffset);
            }
        }

        /// <summary>
        /// Adds offset to the position of every root object that is not blacklisted and raises
        /// the shift events.
        /// </summary>
        private static void ShiftOrigin(Vector3 offset)
        {
            foreach (Transform root in FindObjectsOfType<Transform>(true))
            {
                if (root.parent == null && !Blacklist.Contains(root.gameObject))
                {
                    root.position += offset;
                }
            }
            TotalOffset -= offset;
            OnOriginShiftStart?.Invoke(offset);
            OnOriginShiftFinished?.Invoke(offset);
        }
    }
}
