// Stand-in for Unity's Time: simulated clocks that the stand-in's frame loop advances by a fixed step.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>The fixed step of one frame of the stand-in, in seconds of unscaled time.</summary>
        public const float FrameStep = 1f / 60f;
        static float scale = 1f;
        static double scaledClock;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime => deltaTime;
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;
        public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }

        /// <summary>One frame: the unscaled clocks by the fixed step, the scaled clock by the step times timeScale.</summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            unscaledTime = (float)(frameCount / 60.0);
            deltaTime = FrameStep * scale;
            scaledClock += FrameStep * (double)scale;
            time = (float)scaledClock;
        }

        internal static void Reset()
        {
            scaledClock = 0;
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = levelLoadTime = 0f;
            frameCount = 0;
            scale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
