// Stand-in for UnityEngine.Debug: logs to standard output with [warning] and [error] prefixes; draws nothing.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true here; Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        /// <summary>
        /// The context is dropped; in Unity it links the console entry to that object.
        /// </summary>
        static void Write(string prefix, object message, Object context = null) => PlayerLoopHost.Out.WriteLine(prefix + (message ?? "Null"));
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("[warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[warning] ", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("[warning] ", string.Format(format, args));
        public static void LogError(object message) => Write("[error] ", message);
        public static void LogError(object message, Object context) => Write("[error] ", message);
        public static void LogErrorFormat(string format, params object[] args) => Write("[error] ", string.Format(format, args));
        public static void LogException(Exception exception) => Write("[error] ", exception);
        public static void LogException(Exception exception, Object context) => Write("[error] ", exception);
        public static void Assert(bool condition, object message = null) { if (!condition) Write("[error] Assertion failed: ", message); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }
}
