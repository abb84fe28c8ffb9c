// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.Object, the base
// of every engine object, with the engine's null test for destroyed objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>How FindObjectsByType orders its result.</summary>
    public enum FindObjectsSortMode
    {
        /// <summary>No particular order.</summary>
        None,
        /// <summary>By instance id.</summary>
        InstanceID,
    }

    /// <summary>Whether FindObjectsByType also returns inactive objects.</summary>
    public enum FindObjectsInactive
    {
        /// <summary>Active objects only.</summary>
        Exclude,
        /// <summary>Inactive objects too.</summary>
        Include,
    }

    /// <summary>
    /// The base of engine objects. A destroyed object compares equal to null and converts to
    /// false, as the engine's objects do.
    /// </summary>
    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId;
        private string objectName = "";

        /// <summary>Set once the engine has destroyed the object.</summary>
        internal bool isDestroyed;

        /// <summary>Creates an object with a fresh instance id.</summary>
        public Object()
        {
            instanceId = nextInstanceId++;
        }

        /// <summary>The object's name; a component shares its game object's name.</summary>
        public string name
        {
            get => NameOf();
            set => Rename(value);
        }

        internal virtual string NameOf() => objectName;

        internal virtual void Rename(string value) => objectName = value ?? "";

        /// <summary>The id that tells objects apart.</summary>
        public int GetInstanceID() => instanceId;

        /// <inheritdoc/>
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <inheritdoc/>
        public override bool Equals(object other)
        {
            if (other is Object that) return this == that;
            // Compared with a plain null, a destroyed object counts as null.
            return other == null && isDestroyed;
        }

        /// <inheritdoc/>
        public override int GetHashCode() => instanceId;

        private static bool IsGone(Object value) => ReferenceEquals(value, null) || value.isDestroyed;

        /// <summary>Equal when both are the same live object or both are null or destroyed.</summary>
        public static bool operator ==(Object left, Object right)
        {
            bool leftGone = IsGone(left);
            bool rightGone = IsGone(right);
            if (leftGone || rightGone) return leftGone && rightGone;
            return ReferenceEquals(left, right);
        }

        /// <summary>The opposite of ==.</summary>
        public static bool operator !=(Object left, Object right) => !(left == right);

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys the object at the end of the frame after the delay.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsGone(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsGone(obj)) return;
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>Keeps the object across scene loads; there is only one scene here.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>A copy of the original, with its components and saved field values, at the position.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiator.Clone(original, position);

        /// <summary>Every live object of the type in active objects.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>Every live object of the type.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            bool includeInactive = findObjectsInactive == FindObjectsInactive.Include;
            foreach (GameObject gameObject in EngineLoop.AllGameObjects())
            {
                if (!includeInactive && !gameObject.activeInHierarchy) continue;
                if (gameObject is T asObject) found.Add(asObject);
                foreach (Component component in gameObject.components)
                {
                    if (component is T match) found.Add(match);
                }
            }
            if (sortMode == FindObjectsSortMode.InstanceID)
                found.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return found.ToArray();
        }
    }
}
