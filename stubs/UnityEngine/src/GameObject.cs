// Stand-in for the Unity engine, written from this tree's callers: GameObject, the holder of
// components in the scene's hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene: a name, an activity flag, a transform and components.
    /// </summary>
    public sealed class GameObject : Object
    {
        /// <summary>The components in the order they were added; the transform is first.</summary>
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        private Transform ownTransform;

        /// <summary>A new active object at the scene's root.</summary>
        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        /// <summary>A new active object with the given components.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            ownTransform = rect ? new RectTransform() : new Transform();
            Attach(ownTransform);
            EngineLoop.Register(this);
            foreach (Type type in components)
            {
                if (type == typeof(Transform) || type == typeof(RectTransform)) continue;
                AddComponent(type);
            }
        }

        /// <summary>The object's transform.</summary>
        public Transform transform => ownTransform;

        /// <summary>The object's own activity flag.</summary>
        public bool activeSelf => active;

        /// <summary>Whether the object and all its parents are active.</summary>
        public bool activeInHierarchy
        {
            get
            {
                if (!active || isDestroyed) return false;
                Transform parent = ownTransform.parentTransform;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Turns the object on or off, with the engine's OnEnable/OnDisable calls.</summary>
        public void SetActive(bool value)
        {
            if (active == value || isDestroyed) return;
            bool wasActive = activeInHierarchy;
            active = value;
            bool nowActive = activeInHierarchy;
            if (wasActive != nowActive) EngineLoop.HierarchyActivityChanged(this, nowActive);
        }

        internal void Attach(Component component)
        {
            component.ownerObject = this;
            components.Add(component);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = ownTransform;
            replacement.ownerObject = this;
            replacement.TakeOver(old);
            components[components.IndexOf(old)] = replacement;
            ownTransform = replacement;
            old.isDestroyed = true;
        }

        /// <summary>Adds a component of the type, running its Awake and OnEnable on an active object.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component of the type, running its Awake and OnEnable on an active object.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(ownTransform is RectTransform))
                    ReplaceTransform(new RectTransform());
                return ownTransform;
            }
            EngineLoop.AddRequired(this, componentType);
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            EngineLoop.ComponentAdded(component);
            return component;
        }

        /// <summary>The first component of the type on this object, or null.</summary>
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        /// <summary>The first component of the type on this object, or null.</summary>
        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (!component.isDestroyed && type.IsInstanceOfType(component)) return component;
            }
            return null;
        }

        /// <summary>Whether the object has a component of the type, and that component.</summary>
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>The first component of the type on this object or an active child.</summary>
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>The first component of the type on this object or a child.</summary>
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>Every component of the type on this object and its active children.</summary>
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>Every component of the type on this object and its children, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            foreach (Component component in gameObject.components)
            {
                if (!component.isDestroyed && component is T match) found.Add(match);
            }
            foreach (Transform child in gameObject.transform.children)
            {
                if (!child.gameObject.isDestroyed) Collect(child.gameObject, includeInactive, found);
            }
        }

        /// <summary>The first component of the type on this object or a parent.</summary>
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        /// <summary>The first component of the type on this object or a parent.</summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform at = ownTransform; at != null; at = at.parentTransform)
            {
                if (!includeInactive && !at.gameObject.activeInHierarchy) continue;
                T found = at.gameObject.GetComponent<T>();
                if (found != null && !(found is Object gone && gone.isDestroyed)) return found;
            }
            return default;
        }
    }
}
