/*
 * Keeps a shadow object beneath a source transform. Each frame it moves to the terrain below the
 * source and aligns with the ground normal there; if no terrain is found, it sits at height zero
 * facing the source's flattened heading. Once the source is gone, it destroys its own object.
 */
#region

using Falcon.Utilities;
using UnityEngine;

#endregion

namespace Falcon {
    public class Shadow : MonoBehaviour {
        public Transform ShadowSource;
        bool wasSourceDestroyed;

        void Update() {
            if (ShadowSource == null) {
                Destroy(gameObject);
                wasSourceDestroyed = true;
            }

            // Destroy does not stop the current Update, so the flag skips placement, which would
            // otherwise read the missing source.
            if (!wasSourceDestroyed) {
                UpdateShadowLocation();
            }
        }

        void UpdateShadowLocation() {
            var sourcePosition = ShadowSource.position;
            if (TerrainTools.GetTerrainIntersectionBelow(ShadowSource.position, true, out var groundPoint, out var normal)) {
                sourcePosition.y = groundPoint.y;
                transform.position = sourcePosition;
                // Projecting the source's forward onto the ground plane keeps the shadow's heading
                // while it lies flat on sloped terrain.
                var forward = Vector3.ProjectOnPlane(ShadowSource.forward, normal);
                transform.rotation = Quaternion.LookRotation(forward, normal);
                return;
            }

            // Fallback when no terrain is below: the shadow faces the source's horizontal heading
            // at height zero.
            transform.forward = Vector3.ProjectOnPlane(ShadowSource.forward, Vector3.up);
            sourcePosition.y = 0f;
            transform.position = sourcePosition;
        }
    }
}
