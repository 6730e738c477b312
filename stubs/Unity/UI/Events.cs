// Stand-in for Unity's UnityEngine.Events: UnityEvent, UnityEvent<T>, UnityAction. Listeners run in
// the order they were added; Instantiate copies an event without the listeners added from code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        private readonly List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        /// <summary>A snapshot, so listeners added or removed while invoking wait for the next Invoke.</summary>
        protected Delegate[] Calls => calls.ToArray();

        public void RemoveAllListeners() => calls.Clear();

        /// <summary>Every listener in the stand-in is a runtime one, so the copy starts empty.</summary>
        internal UnityEventBase CloneWithoutRuntimeListeners() => (UnityEventBase)Activator.CreateInstance(GetType());
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void Invoke() { foreach (Delegate d in Calls) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void Invoke(T0 arg0) { foreach (Delegate d in Calls) ((UnityAction<T0>)d)(arg0); }
    }
}
