// Stand-in for the Unity engine, written from this tree's callers: what Object.Instantiate does.
// A copy gets the original's objects, components and the fields the engine saves (public fields
// and [SerializeField] ones, not [NonSerialized], readonly or static ones); references to objects
// inside the copied hierarchy point at their copies, others stay as they were.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Instantiator
    {
        internal static Object Clone(Object original, Vector3 position)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            EngineLoop.DeferWake(true);
            GameObject root;
            try
            {
                root = CopyObject(source, map);
                root.name = source.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map)
                {
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                }
                root.transform.position = position;
            }
            finally
            {
                EngineLoop.DeferWake(false);
            }
            if (!EngineLoop.WakeDeferred) EngineLoop.WakeObject(root);
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CopyObject(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = source.transform is RectTransform
                ? new GameObject(source.name, typeof(RectTransform))
                : new GameObject(source.name);
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components)
            {
                if (component is Transform || component.isDestroyed) continue;
                var added = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(added);
                EngineLoop.ComponentAdded(added);
                map[component] = added;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyObject(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            // Asset copies here get every instance field that is not readonly, private and
            // [NonSerialized] ones included, unlike Unity, which copies only the fields it
            // serializes.
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>Whether the engine saves the field with its object.</summary>
        private static bool Saved(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map, bool everyField = false)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (everyField ? field.IsInitOnly : !Saved(field)) continue;
                    if (CopyValue(field.GetValue(from), field.FieldType, map, out object value)) field.SetValue(to, value);
                }
            }
        }

        /// <summary>The value as the copy holds it; false for a value the engine does not save.</summary>
        private static bool CopyValue(object value, Type declared, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            // A null field of a [Serializable] class type stays null in the copy here, unlike
            // Unity, whose serializer does not keep null for custom classes and gives the copy a
            // new instance.
            if (value == null) return IsSavedType(declared);
            if (value is Object engineObject)
            {
                if (map.TryGetValue(engineObject, out object mapped)) copy = mapped;
                return true;
            }
            Type type = value.GetType();
            // Every struct is copied as it stands here, unlike Unity, which serializes a custom
            // struct only when it is marked [Serializable].
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return true;
            if (value is Array array)
            {
                Type element = type.GetElementType();
                var copied = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (CopyValue(array.GetValue(i), element, map, out object item)) copied.SetValue(item, i);
                }
                copy = copied;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var copied = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copied.Add(CopyValue(item, element, map, out object itemCopy) ? itemCopy : null);
                }
                copy = copied;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copied = Activator.CreateInstance(type);
                CopyFields(value, copied, map);
                copy = copied;
                return true;
            }
            return false;
        }

        private static bool IsSavedType(Type type)
            => typeof(Object).IsAssignableFrom(type) || type == typeof(string) || type.IsArray
                || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                || type.IsDefined(typeof(SerializableAttribute), false);
    }
}
