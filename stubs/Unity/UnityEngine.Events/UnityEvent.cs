// Stand-in for Unity's UnityEvent and UnityAction: listeners called in order; persistent listeners survive Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>Persistent listeners stand for the calls wired in the scene (the player adds them) and are remapped by Instantiate;
    /// runtime listeners (AddListener) are not copied, as in Unity.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> persistent = new List<Delegate>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners() => runtime.Clear();

        protected void Add(Delegate call) => runtime.Add(call);

        protected void Remove(Delegate call) => runtime.RemoveAll(d => d.Equals(call));

        protected void AddPersistent(Delegate call) => persistent.Add(call);

        /// <summary>A snapshot of the listeners, persistent first.</summary>
        protected List<Delegate> Calls()
        {
            var calls = new List<Delegate>(persistent);
            calls.AddRange(runtime);
            return calls;
        }

        /// <summary>A copy keeping the persistent listeners, with their targets inside the cloned hierarchy swapped for the clones.</summary>
        internal UnityEventBase CloneWith(IDictionary<object, object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate call in persistent)
            {
                copy.persistent.Add(call.Target != null && map.TryGetValue(call.Target, out object target)
                    ? Delegate.CreateDelegate(call.GetType(), target, call.Method)
                    : call);
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        /// <summary>Wires a call as the scene would (kept by Instantiate).</summary>
        public void AddPersistentListener(UnityAction call) => AddPersistent(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        /// <summary>Wires a call as the scene would (kept by Instantiate).</summary>
        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Calls())
            {
                call(arg0, arg1);
            }
        }
    }
}
