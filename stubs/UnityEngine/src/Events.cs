// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.Events, the events
// interface elements raise.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>A listener with no arguments.</summary>
    public delegate void UnityAction();

    /// <summary>A listener with one argument.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>An event with no arguments; listeners run in the order they were added.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private readonly List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction call) => listeners.Add(call);

        /// <summary>Removes every listener added in code.</summary>
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Calls every listener.</summary>
        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }

    /// <summary>An event with one argument; listeners run in the order they were added.</summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        /// <summary>Adds a listener.</summary>
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        /// <summary>Removes a listener.</summary>
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        /// <summary>Calls every listener.</summary>
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in listeners.ToArray()) listener(arg0);
        }
    }
}
