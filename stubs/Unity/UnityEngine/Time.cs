// Stand-in for Unity's Time: game time advanced by the frame runner.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Seconds of game time since the start, advanced by each frame.</summary>
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float fixedTime => time;

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void BeginFrame(float frameSeconds)
        {
            frameCount++;
            deltaTime = frameSeconds * timeScale;
            time += deltaTime;
        }
    }
}
