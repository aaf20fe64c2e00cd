// Stand-in for Unity's UnityEngine.Time (engine not available): simulated clock advanced by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD, levelLoadTimeD;
        internal static float frameDelta, frameUnscaledDelta;
        internal static bool inFixedStep;

        public static float time => (float)(inFixedStep ? fixedTimeD : timeD);
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime => frameUnscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Simulated unscaled time advanced by the host, unlike Unity, where this is real elapsed
        /// time since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)unscaledTimeD;
        public static float timeSinceLevelLoad => (float)(timeD - levelLoadTimeD);

        internal static void Reset()
        {
            timeD = unscaledTimeD = fixedTimeD = levelLoadTimeD = 0;
            frameDelta = frameUnscaledDelta = 0f;
            inFixedStep = false;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }
}
