// Stand-in for UnityEngine.Time (Unity is not part of this build): a clock advanced by EngineLoop.Step, one step per frame.
namespace UnityEngine {
    public static class Time {
        private static float _timeScale = 1f;

        // Scaled game time of the current frame.
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        // Advances with the frames too (by the unscaled step), so a stepped clock stays deterministic.
        public static float realtimeSinceStartup { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeScale {
            get { return _timeScale; }
            set { _timeScale = value < 0 ? 0 : value; }
        }

        internal static void Advance(float delta) {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            realtimeSinceStartup += delta;
            deltaTime = delta * _timeScale;
            time += deltaTime;
        }

        internal static void Reset() {
            time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            _timeScale = 1f;
        }
    }
}
