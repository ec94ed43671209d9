/*
 * Parents a flat shadow prefab under this object at Awake, places it at Offset on the local XZ
 * plane and stretches it to Size; when the object is selected, the same rectangle is drawn as a
 * gizmo.
 */
using UnityEngine;

namespace Falcon {
    public class ShadowCasterQuadSimple : MonoBehaviour {
        public GameObject ShadowPrefab;

        public Vector2 Size = new Vector2(2.5f, 6f);

        public Vector2 Offset = Vector2.zero;

        void Awake() {
            var shadow = Instantiate(ShadowPrefab, transform, false);
            // Offset.y and Size.y map to the local Z axis, and the height stays at 0 with a scale
            // of 1.
            shadow.transform.localPosition = new Vector3(Offset.x, 0f, Offset.y);
            shadow.transform.localScale = new Vector3(Size.x, 1f, Size.y);
        }

        void OnDrawGizmosSelected() {
            Gizmos.color = Color.yellow;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawWireCube(new Vector3(Offset.x, 0f, Offset.y), new Vector3(Size.x, 0f, Size.y));
        }
    }
}
