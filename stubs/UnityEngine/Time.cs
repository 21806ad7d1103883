// Stand-in for Unity's UnityEngine.Time: the stand-in engine loop advances it by a fixed step per frame.
using System.Diagnostics;

namespace UnityEngine
{
    public sealed class Time
    {
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        internal static float s_time, s_unscaledTime, s_deltaTime, s_unscaledDeltaTime, s_fixedTime, s_levelLoadTime, s_smoothDeltaTime;
        internal static bool s_inFixedUpdate;
        static float s_timeScale = 1f;

        public static float time => s_inFixedUpdate ? s_fixedTime : s_time;
        public static float deltaTime => s_inFixedUpdate ? fixedDeltaTime : s_deltaTime;
        public static float unscaledTime => s_unscaledTime;
        public static float unscaledDeltaTime => s_unscaledDeltaTime;
        public static float fixedTime => s_fixedTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Advance never clamps the step by maximumDeltaTime, which is only stored here, unlike
        /// Unity, which caps deltaTime at this value.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float smoothDeltaTime => s_smoothDeltaTime;
        public static float timeScale { get => s_timeScale; set => s_timeScale = value < 0 ? 0 : value; }
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;

        internal static void Advance(float step)
        {
            frameCount++;
            s_unscaledDeltaTime = step;
            s_unscaledTime += step;
            s_deltaTime = step * s_timeScale;
            s_time += s_deltaTime;
            s_smoothDeltaTime = frameCount == 1 ? s_deltaTime : s_smoothDeltaTime + (s_deltaTime - s_smoothDeltaTime) * 0.2f;
        }
        internal static void Reset()
        {
            s_time = s_unscaledTime = s_deltaTime = s_unscaledDeltaTime = s_fixedTime = s_levelLoadTime = s_smoothDeltaTime = 0;
            s_inFixedUpdate = false; s_timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0;
        }
    }
}
