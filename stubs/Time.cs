// Stand-in for Unity's Time on a simulated clock: a frame is 1/frame-rate simulated seconds;
// scaled time, unscaled time, fixed steps of scaled time and fixedUnscaledDeltaTime (the
// unscaled time between the last two fixed steps). Own code, written from what the scripts call.
namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        static float frame_unscaled_start;
        static float frame_dt;
        static float last_fixed_unscaled;
        static float fixed_time;
        static float level_load_time;

        public static float timeScale
        {
            get { return scale; }
            set { scale = Mathf.Max(0f, value); }
        }

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get; private set; } = 0.02f;
        public static float timeSinceLevelLoad { get { return time - level_load_time; } }

        internal static void Reset()
        {
            scale = 1f;
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frame_unscaled_start = frame_dt = last_fixed_unscaled = fixed_time = level_load_time = 0f;
            fixedDeltaTime = fixedUnscaledDeltaTime = 0.02f;
        }

        internal static void LevelLoaded() { level_load_time = time; }

        internal static void BeginFrame(float dt)
        {
            frame_unscaled_start = unscaledTime;
            frame_dt = dt;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * scale;
            time += deltaTime;
        }

        // Runs the fixed steps that fall within this frame's scaled time; during each step
        // deltaTime is fixedDeltaTime, as in Unity.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixed_time + fixedDeltaTime > time) return false;
            fixed_time += fixedDeltaTime;
            float into_frame = deltaTime > 0f ? (fixed_time - (time - deltaTime)) / deltaTime : 1f;
            float at = frame_unscaled_start + Mathf.Clamp01(into_frame) * frame_dt;
            fixedUnscaledDeltaTime = at - last_fixed_unscaled;
            last_fixed_unscaled = at;
            frame_scaled_delta = deltaTime;
            deltaTime = fixedDeltaTime;
            return true;
        }

        static float frame_scaled_delta = -1f;

        internal static void EndFixedSteps()
        {
            if (frame_scaled_delta >= 0f) deltaTime = frame_scaled_delta;
            frame_scaled_delta = -1f;
        }
    }
}
