// Stand-in for Unity's coroutines: Coroutine, the yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running IEnumerator owned by a MonoBehaviour; the frame runner resumes it when what it yielded is ready.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        readonly MonoBehaviour owner;
        readonly IEnumerator root;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingFor;
        int readyFrame;
        float readyTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
            running.Add(this);
        }

        internal bool Runs(IEnumerator routine) => ReferenceEquals(root, routine);

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            running.Remove(this);
        }

        /// <summary>True when what the coroutine waits for is ready: in the end-of-frame phase only WaitForEndOfFrame is.</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (done)
            {
                return false;
            }
            if (waitingFor is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || Time.frameCount < readyFrame)
            {
                return false;
            }
            switch (waitingFor)
            {
                case WaitForSeconds w:
                    return Time.time >= readyTime;
                case Coroutine c:
                    return c.done;
                case CustomYieldInstruction custom:
                    try
                    {
                        return !custom.keepWaiting;
                    }
                    catch (Exception e)
                    {
                        // As in Unity, an exception while the instruction is polled ends the coroutine
                        Debug.LogException(e);
                        Stop();
                        return false;
                    }
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs the coroutine up to its next yield; nested IEnumerators run in place.</summary>
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingFor = yielded;
                readyFrame = Time.frameCount + 1;
                if (yielded is WaitForSeconds wait)
                {
                    readyTime = Time.time + wait.seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting => !predicate();
    }

    /// <summary>An operation the frame runner polls once a frame until it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
        bool done;

        internal AsyncOperation()
        {
            pending.Add(this);
        }

        public bool isDone => done;

        public float progress { get; protected set; }

        /// <summary>
        /// Stored but not read by this class, while in Unity, setting it to false holds a scene
        /// load at progress 0.9 with isDone false until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Called once a frame; true when the operation has finished its work.</summary>
        internal virtual bool Tick()
        {
            // A plain operation here reports done on the first frame the runner polls it, so its
            // progress jumps from 0 straight to 1.
            return true;
        }

        internal void Complete()
        {
            pending.Remove(this);
            progress = 1f;
            done = true;
        }
    }
}
