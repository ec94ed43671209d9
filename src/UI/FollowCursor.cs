/*
 * Moves this UI element to the mouse's screen position every frame. Its child images show only
 * while a main camera exists and are hidden otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Falcon.UI
{
    public class FollowCursor : MonoBehaviour
    {
        private RectTransform rect;
        private Image[] images;

        void Awake()
        {
            rect = GetComponent<RectTransform>();
            // Images are gathered once here, so child images added later are never toggled.
            images = GetComponentsInChildren<Image>();
        }

        void Update()
        {
            if (Camera.main != null)
            {
                var pointerPosition = Input.mousePosition;
                var worldPointer = Camera.main.ScreenToWorldPoint(pointerPosition);
                worldPointer.z = 0;
                rect.anchoredPosition = pointerPosition;

                foreach (var image in images)
                {
                    image.enabled = true;
                }
            }
            else
            {
                foreach (var image in images)
                {
                    image.enabled = false;
                }
            }
        }
    }
}
