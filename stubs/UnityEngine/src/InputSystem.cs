// Stand-in for the Unity engine, written from this tree's callers: UnityEngine.InputSystem's
// devices. The machine has none: the keyboard and mouse here are the stand-in's, driven through
// StandInDevices between frames; there is no touchscreen.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button: pressed from one frame up to (not including) another.</summary>
    public class ButtonControl
    {
        /// <summary>The first frame the button is down.</summary>
        internal int downFrame = int.MaxValue;

        /// <summary>The first frame the button is up again.</summary>
        internal int upFrame = int.MaxValue;

        /// <summary>Whether the button is down this frame.</summary>
        public bool isPressed => Time.frameCount >= downFrame && Time.frameCount < upFrame;

        /// <summary>Whether the button went down this frame.</summary>
        public bool wasPressedThisFrame => Time.frameCount == downFrame;

        /// <summary>Holds the button down from the next frame for the given number of frames.</summary>
        internal void PressNextFrame(int frames)
        {
            downFrame = Time.frameCount + 1;
            upFrame = downFrame + Math.Max(1, frames);
        }
    }

    /// <summary>A key on the keyboard.</summary>
    public class KeyControl : ButtonControl
    {
    }

    /// <summary>A two-part value such as a position.</summary>
    public class Vector2Control
    {
        /// <summary>The value now.</summary>
        internal Vector2 value;

        /// <summary>The value now.</summary>
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>A device that points at the screen.</summary>
    public class Pointer
    {
        /// <summary>The pointer in use: the mouse.</summary>
        public static Pointer current => Mouse.current;

        /// <summary>Where the pointer is, in screen pixels.</summary>
        public Vector2Control position { get; } = new Vector2Control();

        /// <summary>The pointer's main press.</summary>
        public virtual ButtonControl press { get; } = new ButtonControl();
    }

    /// <summary>The mouse.</summary>
    public class Mouse : Pointer
    {
        private static readonly Mouse device = new Mouse();

        /// <summary>The mouse.</summary>
        public static new Mouse current => device;

        /// <summary>The left button.</summary>
        public ButtonControl leftButton { get; } = new ButtonControl();

        /// <summary>The right button.</summary>
        public ButtonControl rightButton { get; } = new ButtonControl();

        /// <summary>The main press: the left button.</summary>
        public override ButtonControl press => leftButton;
    }

    /// <summary>A touchscreen; the machine has none.</summary>
    public class Touchscreen : Pointer
    {
        /// <summary>Always null: there is no touchscreen.</summary>
        public static new Touchscreen current => null;
    }

    /// <summary>The keyboard.</summary>
    public class Keyboard
    {
        private static readonly Keyboard device = new Keyboard();
        private readonly Dictionary<string, KeyControl> keys = new Dictionary<string, KeyControl>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The keyboard.</summary>
        public static Keyboard current => device;

        private KeyControl Key(string name)
        {
            if (!keys.TryGetValue(name, out KeyControl key))
            {
                key = new KeyControl();
                keys[name] = key;
            }
            return key;
        }

        /// <summary>The key of the name (the property's name without "Key"), or null.</summary>
        internal KeyControl Find(string name)
        {
            var property = typeof(Keyboard).GetProperty(name + "Key",
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            return property == null ? null : (KeyControl)property.GetValue(this);
        }

        /// <summary>The a key.</summary>
        public KeyControl aKey => Key("a");

        /// <summary>The b key.</summary>
        public KeyControl bKey => Key("b");

        /// <summary>The d key.</summary>
        public KeyControl dKey => Key("d");

        /// <summary>The i key.</summary>
        public KeyControl iKey => Key("i");

        /// <summary>The k key.</summary>
        public KeyControl kKey => Key("k");

        /// <summary>The n key.</summary>
        public KeyControl nKey => Key("n");

        /// <summary>The q key.</summary>
        public KeyControl qKey => Key("q");

        /// <summary>The s key.</summary>
        public KeyControl sKey => Key("s");

        /// <summary>The w key.</summary>
        public KeyControl wKey => Key("w");

        /// <summary>The space key.</summary>
        public KeyControl spaceKey => Key("space");

        /// <summary>The enter key.</summary>
        public KeyControl enterKey => Key("enter");

        /// <summary>The escape key.</summary>
        public KeyControl escapeKey => Key("escape");

        /// <summary>The leftArrow key.</summary>
        public KeyControl leftArrowKey => Key("leftArrow");

        /// <summary>The rightArrow key.</summary>
        public KeyControl rightArrowKey => Key("rightArrow");

        /// <summary>The upArrow key.</summary>
        public KeyControl upArrowKey => Key("upArrow");

        /// <summary>The downArrow key.</summary>
        public KeyControl downArrowKey => Key("downArrow");
    }
}
