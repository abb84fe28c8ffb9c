// Stand-in for the Unity engine, written from this tree's callers: coroutines and the
// instructions they yield.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The base of what a coroutine yields to wait.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Waits until the end of the frame, after every LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield that waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        /// <summary>Whether the coroutine keeps waiting.</summary>
        public abstract bool keepWaiting { get; }

        /// <inheritdoc/>
        public object Current => null;

        /// <inheritdoc/>
        public bool MoveNext() => keepWaiting;

        /// <inheritdoc/>
        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits the given seconds of unscaled time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;

        /// <summary>Waits the given seconds of unscaled time.</summary>
        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        /// <summary>The seconds to wait.</summary>
        public float waitTime { get; set; }

        /// <inheritdoc/>
        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.unscaledTime + waitTime;
                bool waiting = Time.unscaledTime < waitUntil;
                if (!waiting) waitUntil = -1f;
                return waiting;
            }
        }
    }

    /// <summary>A running coroutine, as StartCoroutine returns it.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        /// <summary>The enumerators being run, innermost last.</summary>
        internal readonly Stack<IEnumerator> frames = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            frames.Push(routine);
        }

        internal void Stop()
        {
            finished = true;
            frames.Clear();
        }
    }
}
