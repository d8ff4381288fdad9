using Tests.Support;
using UnityEngine;

namespace Tests.Program
{
    /// <summary>The Unity stand-in's scene is shared by the whole process: each test of the "Player" collection starts from an empty one.</summary>
    internal static class Scene
    {
        internal static void Clear()
        {
            // ApiHandler reads EVRAFEN_API_URL once, when its type initializes: the server stand-in starts before any script runs
            _ = TestServer.Url;
            foreach (GameObject root in FrameRunner.Roots())
            {
                Object.Destroy(root);
            }
            FrameRunner.Step(0f);
        }

        /// <summary>Runs frames of 50 ms, paced in real time, until the condition holds or 15 s passed.</summary>
        internal static void RunUntil(System.Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++)
            {
                FrameRunner.Run(0.05f, 0.05f);
            }
        }
    }
}
