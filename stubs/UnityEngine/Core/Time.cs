// Stand-in for Unity's Time: advances only through the frame loop (1/60 s a frame, scaled by timeScale), so runs are deterministic.
namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameDuration = 1f / 60f;

        static double s_Time, s_UnscaledTime, s_FixedTime, s_LevelLoadTime;
        static float s_DeltaTime, s_UnscaledDeltaTime, s_SmoothDeltaTime;
        static float s_TimeScale = 1f, s_FixedDeltaTime = 0.02f;
        static int s_FrameCount;
        static bool s_InFixedStep;

        // Inside FixedUpdate, time and deltaTime read the fixed-step values, as in Unity.
        public static float time { get { return (float)timeAsDouble; } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get { return (float)s_UnscaledTime; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
        public static float smoothDeltaTime { get { return s_SmoothDeltaTime; } }
        public static int frameCount { get { return s_FrameCount; } }
        /// <summary>
        /// Equals unscaledTime, which moves only in BeginFrame, so it stays fixed for a whole frame
        /// and counts 1/60 s per frame. Unity's realtimeSinceStartup reads the real clock and keeps
        /// advancing during a frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_UnscaledTime; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value > 100f ? 100f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value; }
        }

        internal static double timeAsDouble { get { return s_InFixedStep ? s_FixedTime : s_Time; } }

        internal static void BeginFrame()
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = FrameDuration;
            s_DeltaTime = FrameDuration * s_TimeScale;
            s_Time += s_DeltaTime;
            s_UnscaledTime += FrameDuration;
            s_SmoothDeltaTime = s_FrameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        // True while another fixed step is due by the scaled clock; the caller ends it with EndFixedStep.
        internal static bool BeginFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-7)
                return false;
            s_FixedTime += s_FixedDeltaTime;
            s_InFixedStep = true;
            return true;
        }

        internal static void EndFixedStep()
        {
            s_InFixedStep = false;
        }

        internal static void LevelLoaded()
        {
            s_LevelLoadTime = s_Time;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_LevelLoadTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = s_SmoothDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_FrameCount = 0;
            s_InFixedStep = false;
        }
    }
}
