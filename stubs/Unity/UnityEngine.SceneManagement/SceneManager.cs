// Stand-in for Unity's SceneManager: scenes are built by code the player registers per build index and name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal int handle;

        public string name { get; internal set; }

        public int buildIndex { get; internal set; }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        static readonly Dictionary<int, KeyValuePair<string, Action>> builders = new Dictionary<int, KeyValuePair<string, Action>>();
        static int lastHandle = 1;
        static Scene active = new Scene { handle = 1, name = "", buildIndex = -1 };
        static int queuedIndex = -1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Registers the code that builds a scene's objects, under its build index and name.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            builders[buildIndex] = new KeyValuePair<string, Action>(name, build);
        }

        public static Scene GetActiveScene() => active;

        public static Scene GetSceneByName(string name) => active.name == name ? active : default;

        internal static Scene SceneOf(int handle) => handle == active.handle ? active : new Scene { handle = handle, name = handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : "", buildIndex = -1 };

        /// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(int sceneBuildIndex) => queuedIndex = IndexOf(sceneBuildIndex);

        public static void LoadScene(string sceneName) => queuedIndex = IndexOf(sceneName);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => new SceneLoad(IndexOf(sceneBuildIndex));

        public static AsyncOperation LoadSceneAsync(string sceneName) => new SceneLoad(IndexOf(sceneName));

        static int IndexOf(int buildIndex)
        {
            if (!builders.ContainsKey(buildIndex))
            {
                // This throws for an unregistered scene, unlike Unity, which logs an error and
                // loads nothing.
                throw new ArgumentException("Scene with build index " + buildIndex + " is not registered by the player.");
            }
            return buildIndex;
        }

        static int IndexOf(string name)
        {
            foreach (KeyValuePair<int, KeyValuePair<string, Action>> pair in builders)
            {
                if (pair.Value.Key == name)
                {
                    return pair.Key;
                }
            }
            throw new ArgumentException("Scene '" + name + "' is not registered by the player.");
        }

        internal static void LoadQueuedScene()
        {
            if (queuedIndex >= 0)
            {
                int index = queuedIndex;
                queuedIndex = -1;
                Load(index);
            }
        }

        /// <summary>Destroys the current scene's objects (not those kept by DontDestroyOnLoad), builds the new scene and raises sceneLoaded.</summary>
        static void Load(int buildIndex)
        {
            foreach (GameObject root in FrameRunner.Roots())
            {
                if (root.sceneHandle != DontDestroyOnLoadHandle)
                {
                    FrameRunner.DestroyNow(root);
                }
            }
            KeyValuePair<string, Action> builder = builders[buildIndex];
            active = new Scene { handle = ++lastHandle, name = builder.Key, buildIndex = buildIndex };
            try
            {
                builder.Value();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        /// <summary>Progress rises to 0.9 over a few frames; the scene is loaded once activation is allowed.</summary>
        sealed class SceneLoad : AsyncOperation
        {
            readonly int buildIndex;

            internal SceneLoad(int buildIndex)
            {
                this.buildIndex = buildIndex;
            }

            internal override bool Tick()
            {
                // Progress rises by 0.3 a tick up to 0.9 whatever the scene, unlike Unity, where
                // it follows the real loading.
                progress = Mathf.Min(0.9f, progress + 0.3f);
                if (progress < 0.9f || !allowSceneActivation)
                {
                    return false;
                }
                Load(buildIndex);
                return true;
            }
        }
    }
}
