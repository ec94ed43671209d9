// Stand-in for UnityEngine's Canvas, CanvasGroup, Font and text enums (the UI module types outside UnityEngine.UI).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize = 14;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
        public Camera worldCamera;
        public float planeDistance = 100f;
        public int sortingOrder;
        public bool overrideSorting;
        public bool pixelPerfect;

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
                return root;
            }
        }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, where it runs the pending layout and graphic
        /// updates of every canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }

        /// <summary>True when this canvas and every canvas above it are enabled and active.</summary>
        internal static bool Shows(Component c)
        {
            foreach (var canvas in c.GetComponentsInParent<Canvas>(true)) if (!canvas.isActiveAndEnabled) return false;
            return true;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        /// <summary>Whether the groups above a component let it be interacted with.</summary>
        internal static bool AllowsInteraction(Component c)
        {
            foreach (var g in c.GetComponentsInParent<CanvasGroup>(true))
            {
                if (!g.isActiveAndEnabled) continue;
                if (!g.interactable) return false;
                if (g.ignoreParentGroups) break;
            }
            return true;
        }
    }
}
