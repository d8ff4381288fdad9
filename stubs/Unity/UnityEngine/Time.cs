// Stand-in for Unity's Time: game time advanced by the frame runner.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds of game time since the start, advanced by each frame.</summary>
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        /// <summary>
        /// Equals time here, unlike Unity's fixed-step clock.
        /// </summary>
        public static float fixedTime => time;

        /// <summary>The physics step, Unity's default.</summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        internal static void BeginFrame(float frameSeconds)
        {
            frameCount++;
            deltaTime = frameSeconds;
            time += deltaTime;
        }
    }
}
