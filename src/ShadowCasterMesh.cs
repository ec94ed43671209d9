/*
 * Spawns one Shadow instance for this object at Awake, hidden from the hierarchy and scaled by
 * Scale, and lets callers show or hide it.
 */
using UnityEngine;

namespace Falcon {
    public class ShadowCasterMesh : MonoBehaviour {
        public Shadow ShadowPrefab;

        public float Scale = 1f;

        public bool ShouldStartActive = true;

        GameObject shadow;

        void Awake() {
            // This local variable hides the field; the field keeps only the spawned GameObject.
            var shadow = Instantiate(ShadowPrefab);
            shadow.ShadowSource = transform;
            shadow.transform.localScale *= Scale;
            shadow.gameObject.hideFlags = HideFlags.HideInHierarchy;

            this.shadow = shadow.gameObject;
            SetShadowVisible(ShouldStartActive);
        }

        public void SetShadowVisible(bool isVisible) {
            // Guards calls made before Awake or after the shadow has destroyed itself.
            if (shadow != null) {
                shadow.SetActive(isVisible);
            }
        }
    }
}
