// Stand-in for UnityEngine.Time: fixed, repeatable frames of 1/60 s and fixed steps of 0.02 s.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;
        static bool inFixedStep;
        static float frameDelta;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime => deltaTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float time => inFixedStep ? fixedTime : frameTime;
        static float frameTime;
        public static float fixedTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Follows the simulated unscaled time, 1/60 s per frame, not the wall clock as in Unity.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        public static double timeAsDouble => time;
        /// <summary>
        /// Never reset by a scene load here, unlike Unity.
        /// </summary>
        public static float timeSinceLevelLoad => frameTime;
        public static int frameCount { get; private set; }
        public static bool inFixedTimeStep => inFixedStep;
        public static int captureFramerate { get; set; }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = FrameTime;
            unscaledTime += FrameTime;
            frameDelta = FrameTime * timeScale;
            frameTime += frameDelta;
        }
        internal static void BeginFixedStep() { inFixedStep = true; fixedTime += fixedDeltaTime; }
        internal static void EndFixedStep() { inFixedStep = false; }
    }
}
