// Stand-in for the Unity engine's Time (engine not available here): a fixed step per frame, deterministic.
namespace UnityEngine {

    public static class Time {
        static float _timeScale = 1f;

        internal static float Step = 1f / 60f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - _levelLoadTime; } }
        /// <summary>
        /// Unsmoothed here, unlike Unity, which smooths deltaTime over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get { return time; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        internal static float _levelLoadTime;

        public static float timeScale {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance() {
            frameCount++;
            deltaTime = Step * _timeScale;
            time += deltaTime;
            unscaledDeltaTime = Step;
            unscaledTime += Step;
            // Advances by the fixed step, unlike Unity, where realtimeSinceStartup reads the real
            // clock.
            realtimeSinceStartup += Step;
        }

        internal static void Reset() {
            _timeScale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            _levelLoadTime = 0f;
            frameCount = 0;
        }
    }
}
