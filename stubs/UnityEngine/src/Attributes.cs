// Stand-in for the Unity engine, written from this tree's callers: the attributes scripts carry.
using System;

namespace UnityEngine
{
    /// <summary>Saves a private field with the object, so Instantiate copies it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>An editor hint for a field.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        /// <summary>The hint.</summary>
        public readonly string tooltip;

        /// <summary>An editor hint for a field.</summary>
        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    /// <summary>An editor heading above a field.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>The heading.</summary>
        public readonly string header;

        /// <summary>An editor heading above a field.</summary>
        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    /// <summary>Where the editor's Add Component menu lists the script.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        /// <summary>Where the editor's Add Component menu lists the script.</summary>
        public AddComponentMenu(string menuName)
        {
            componentMenu = menuName;
        }

        /// <summary>The menu path.</summary>
        public string componentMenu { get; }
    }

    /// <summary>Components that AddComponent adds first when they are missing.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>The first required type.</summary>
        public Type m_Type0;
        /// <summary>The second required type.</summary>
        public Type m_Type1;
        /// <summary>The third required type.</summary>
        public Type m_Type2;

        /// <summary>Requires one component.</summary>
        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    /// <summary>Runs the script's messages before (negative) or after (positive) the others each frame.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        /// <summary>Runs the script's messages in this order among the others.</summary>
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        /// <summary>The order; scripts without the attribute have 0.</summary>
        public int order { get; }
    }

    /// <summary>When a [RuntimeInitializeOnLoadMethod] method runs.</summary>
    public enum RuntimeInitializeLoadType
    {
        /// <summary>After the scene's objects are created and awake.</summary>
        AfterSceneLoad = 0,
        /// <summary>Before the scene's objects are created.</summary>
        BeforeSceneLoad = 1,
    }

    /// <summary>A static method the engine calls once at start.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {

        /// <summary>Runs the method at the given time.</summary>
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        /// <summary>When the method runs.</summary>
        public RuntimeInitializeLoadType loadType { get; }
    }
}
