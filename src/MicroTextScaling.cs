using UnityEngine;
using UnityEngine.UI;

namespace Falcon {
    public class MicroTextScaling : MonoBehaviour {
        [SerializeField]
        private Text textUnity;

        int lastHeight;

        RectTransform parent;

        void Awake() {
            parent = transform.parent.GetComponent<RectTransform>();
            UpdateScaling();
        }

        void Update() {
            UpdateScaling();
        }

        private void UpdateScaling() {
            // This only runs when the height changes. lastHeight starts at 0, so the first call
            // runs.
            if (lastHeight == Screen.height) {
                return;
            }

            // Integer division, then rounding up to a power of two: a height of 1440 gives 22,
            // which becomes 32.
            var clamped = Mathf.NextPowerOfTwo(Screen.height / 64); // At a height of 1080, this is equal to 16.
            if (clamped < 16) {
                clamped = 16;
            }

            textUnity.fontSize = Mathf.Max(16, clamped); // Clampmed for safety, don't know about screens with insane resolutions.
            lastHeight = Screen.height;

            // Rebuilds the parent's layout now so it fits the new font size this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
        }
    }
}
