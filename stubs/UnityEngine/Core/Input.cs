// Stand-in for UnityEngine.Input, fed by the host's `key` and `mouse` commands.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Input
    {
        static readonly HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> downKeys = new HashSet<KeyCode>();
        static Vector3 queuedMouse, mouseDelta;
        static float queuedScroll, scroll;

        public static Vector3 mousePosition { get; set; } = new Vector3(960f, 540f, 0f);
        public static Vector2 mouseScrollDelta => new Vector2(0f, scroll);
        public static bool anyKeyDown => downKeys.Count > 0;
        public static bool anyKey => downKeys.Count > 0;
        public static bool mousePresent => true;

        internal static void QueueKey(KeyCode key) => queuedKeys.Add(key);
        internal static void QueueMouse(float dx, float dy, float wheel) { queuedMouse += new Vector3(dx, dy); queuedScroll += wheel; }

        internal static void BeginFrame()
        {
            downKeys.Clear();
            downKeys.UnionWith(queuedKeys);
            queuedKeys.Clear();
            mouseDelta = queuedMouse; queuedMouse = Vector3.zero;
            scroll = queuedScroll; queuedScroll = 0f;
            mousePosition += mouseDelta;
        }

        public static bool GetKeyDown(KeyCode key) => downKeys.Contains(key);
        /// <summary>
        /// A queued key counts as held for only the one frame after it was queued, so GetKey equals
        /// GetKeyDown here; Unity keeps GetKey true while the key stays down.
        /// </summary>
        public static bool GetKey(KeyCode key) => downKeys.Contains(key);
        /// <summary>
        /// Always false in this stub; Unity reports true in the frame a key is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetMouseButtonDown(int button) => downKeys.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButton(int button) => downKeys.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return mouseDelta.x;
                case "Mouse Y": return mouseDelta.y;
                case "Mouse ScrollWheel": return scroll;
                default: return 0f;
            }
        }
    }
}
