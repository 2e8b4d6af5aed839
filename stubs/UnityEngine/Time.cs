// Stand-in for the Unity engine: Time, advanced by the frame loop (PlayerLoop.Step).
namespace UnityEngine
{
    public static class Time
    {
        static float scaledDelta;
        static float unscaledDelta;
        static float scaledTime;
        static float unscaledTimeValue;
        internal static bool inFixedStep;
        internal static float timeSinceLevelLoadStart;

        public static float time
        {
            get { return inFixedStep ? fixedTime : scaledTime; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : scaledDelta; }
        }

        public static float unscaledTime
        {
            get { return unscaledTimeValue; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        // The time the frame loop has run, unscaled (the player steps it with the real elapsed time).
        public static float realtimeSinceStartup
        {
            get { return unscaledTimeValue; }
        }

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static float fixedTime;

        // the longest step a frame takes, as the engine's maximumDeltaTime
        const float maximumDeltaTime = 1f / 3f;

        internal static int frameCount;

        public static float timeSinceLevelLoad
        {
            get { return scaledTime - timeSinceLevelLoadStart; }
        }

        internal static void BeginFrame(float realDelta)
        {
            if (realDelta < 0f)
                realDelta = 0f;
            frameCount++;
            unscaledDelta = realDelta;
            unscaledTimeValue += realDelta;
            float d = realDelta > maximumDeltaTime ? maximumDeltaTime : realDelta;
            scaledDelta = d * timeScale;
            scaledTime += scaledDelta;
        }
    }
}
