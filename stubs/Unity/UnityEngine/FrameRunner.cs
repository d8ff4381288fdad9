// Stand-in for Unity's player loop: runs the frames and sends the lifecycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Runs the frames: the player and the tests step it; it holds the scene roots and the live scripts.</summary>
    public static class FrameRunner
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>True once Application.Quit was called; the player stops its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            SceneManager.LoadQueuedScene();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            // No FixedUpdate is ever sent in this stub, while Unity calls FixedUpdate on a fixed
            // timestep before Update.
            SendToAll("Update");
            foreach (AsyncOperation op in AsyncOperation.pending.ToArray())
            {
                if (op.Tick())
                {
                    op.Complete();
                }
            }
            ResumeCoroutines(false);
            SendToAll("LateUpdate");
            ResumeCoroutines(true);
            foreach (KeyValuePair<Object, float> entry in destroyQueue.ToArray())
            {
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames for the given game time; paced frames also take that long in real time (for web requests and threads).</summary>
        public static void Run(float seconds, float frameTime = 1f / 60f, bool paced = true)
        {
            var clock = Stopwatch.StartNew();
            for (float t = 0; t < seconds && !QuitRequested; t += frameTime)
            {
                Step(frameTime);
                int wait = (int)((t + frameTime) * 1000 - clock.ElapsedMilliseconds);
                if (paced && wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
        }

        /// <summary>Sends OnApplicationQuit to the live scripts, as the player does when it closes.</summary>
        public static void Shutdown()
        {
            SendToAll("OnApplicationQuit");
        }

        static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in Coroutine.running.ToArray())
            {
                if (c.Ready(endOfFrame))
                {
                    c.Advance();
                }
            }
        }

        /// <summary>Calls a lifecycle message, public or private, declared on the script's type or a base; an IEnumerator result runs as a coroutine.</summary>
        static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!messages.TryGetValue(type, out Dictionary<string, MethodInfo> table))
            {
                messages[type] = table = new Dictionary<string, MethodInfo>();
            }
            if (!table.TryGetValue(message, out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                }
                table[message] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                // Any message that returns an IEnumerator starts a coroutine here, while Unity
                // accepts this for Start but reports an error for messages such as Awake,
                // OnEnable, Update and LateUpdate written as coroutines.
                if (method.Invoke(mb, null) is IEnumerator routine)
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (!roots.Contains(go))
            {
                roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go) => roots.Remove(go);

        internal static int RootIndex(GameObject go) => roots.Where(r => r.sceneHandle == go.sceneHandle).ToList().IndexOf(go);

        /// <summary>The live root objects of every loaded scene, in creation order.</summary>
        public static GameObject[] Roots() => roots.Where(r => !r.destroyed).ToArray();

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
        }

        /// <summary>Awake on first activation, then OnEnable if the script is enabled.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed)
            {
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledCalled = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb && mb.enabledCalled)
            {
                mb.enabledCalled = false;
                Send(mb, "OnDisable");
            }
        }

        /// <summary>Sends the activation messages through a hierarchy whose active state changed; deactivation stops its coroutines.</summary>
        internal static void PropagateActive(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (go.activeInHierarchy != nowActive)
                {
                    return;
                }
                if (nowActive)
                {
                    Activate(c);
                }
                else
                {
                    Deactivate(c);
                    (c as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && !child.destroyed)
                {
                    PropagateActive(child.gameObject, nowActive);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            if (!destroyQueue.Any(e => ReferenceEquals(e.Key, obj)))
            {
                destroyQueue.Add(new KeyValuePair<Object, float>(obj, time));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                bool wasActive = go.activeInHierarchy;
                Transform t = go.transform;
                if (t.parent_ != null)
                {
                    t.parent_.children.Remove(t);
                }
                else
                {
                    roots.Remove(go);
                }
                DestroyHierarchy(go, wasActive);
            }
            else if (obj is Component c && !(obj is Transform))
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // A Transform reaches this branch and only gets its destroyed flag set, leaving
                // its GameObject in place, while Unity refuses to destroy a Transform and logs an
                // error.
                obj.destroyed = true;
            }
        }

        static void DestroyHierarchy(GameObject go, bool wasActive)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyHierarchy(child.gameObject, wasActive && child.gameObject.activeSelf);
            }
            foreach (Component c in go.components.ToArray())
            {
                DestroyComponent(c, wasActive);
            }
            go.destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is MonoBehaviour mb)
            {
                if (wasActive)
                {
                    Deactivate(mb);
                }
                mb.StopAllCoroutines();
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }
}
