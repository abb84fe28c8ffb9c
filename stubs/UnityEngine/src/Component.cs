// Stand-in for the Unity engine, written from this tree's callers: Component, Behaviour and
// MonoBehaviour, the parts a game object is made of.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A part of a game object.</summary>
    public class Component : Object
    {
        /// <summary>The game object the component is attached to.</summary>
        internal GameObject ownerObject;

        /// <summary>The game object the component is attached to.</summary>
        public GameObject gameObject => ownerObject;

        /// <summary>The game object's transform.</summary>
        public Transform transform => ownerObject?.transform;

        internal override string NameOf() => ownerObject != null ? ownerObject.name : base.NameOf();

        internal override void Rename(string value)
        {
            if (ownerObject != null) ownerObject.name = value;
            else base.Rename(value);
        }

        /// <summary>The first component of the type on the same object.</summary>
        public T GetComponent<T>() => ownerObject.GetComponent<T>();

        /// <summary>Whether the object has a component of the type, and that component.</summary>
        public bool TryGetComponent<T>(out T component) => ownerObject.TryGetComponent(out component);

        /// <summary>The first component of the type on the object or an active child.</summary>
        public T GetComponentInChildren<T>() => ownerObject.GetComponentInChildren<T>();

        /// <summary>The first component of the type on the object or a child.</summary>
        public T GetComponentInChildren<T>(bool includeInactive) => ownerObject.GetComponentInChildren<T>(includeInactive);

        /// <summary>Every component of the type on the object and its active children.</summary>
        public T[] GetComponentsInChildren<T>() => ownerObject.GetComponentsInChildren<T>();

        /// <summary>Every component of the type on the object and its children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ownerObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>The first component of the type on the object or a parent.</summary>
        public T GetComponentInParent<T>() => ownerObject.GetComponentInParent<T>();

        /// <summary>The first component of the type on the object or a parent.</summary>
        public T GetComponentInParent<T>(bool includeInactive) => ownerObject.GetComponentInParent<T>(includeInactive);
    }

    /// <summary>A component that can be turned on and off.</summary>
    public class Behaviour : Component
    {
        [SerializeField] private bool enabledFlag = true;

        /// <summary>Whether Awake has run.</summary>
        internal bool awoken;

        /// <summary>Whether OnEnable has run more recently than OnDisable.</summary>
        internal bool live;

        /// <summary>Whether the component runs; turning it sends OnEnable/OnDisable on an active object.</summary>
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        /// <summary>Whether the component is enabled on an active object.</summary>
        public bool isActiveAndEnabled => enabledFlag && ownerObject != null && ownerObject.activeInHierarchy;
    }

    /// <summary>
    /// The base of the game's scripts. The engine finds their Awake, OnEnable, Start, FixedUpdate,
    /// Update, LateUpdate, OnDisable, OnDestroy and OnApplicationQuit by name and calls them.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>The coroutines this script runs.</summary>
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Whether Start has run.</summary>
        internal bool started;

        /// <summary>Starts a coroutine, running it up to its first yield now.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            EngineLoop.Step(coroutine);
            return coroutine;
        }

        /// <summary>Stops a coroutine this script started.</summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            coroutines.Remove(routine);
        }

        /// <summary>Stops every coroutine this script started.</summary>
        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray()) coroutine.Stop();
            coroutines.Clear();
        }
    }
}
