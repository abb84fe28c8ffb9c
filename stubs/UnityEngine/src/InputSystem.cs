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

        /// <summary>The c key.</summary>
        public KeyControl cKey => Key("c");

        /// <summary>The d key.</summary>
        public KeyControl dKey => Key("d");

        /// <summary>The e key.</summary>
        public KeyControl eKey => Key("e");

        /// <summary>The f key.</summary>
        public KeyControl fKey => Key("f");

        /// <summary>The g key.</summary>
        public KeyControl gKey => Key("g");

        /// <summary>The h key.</summary>
        public KeyControl hKey => Key("h");

        /// <summary>The i key.</summary>
        public KeyControl iKey => Key("i");

        /// <summary>The j key.</summary>
        public KeyControl jKey => Key("j");

        /// <summary>The k key.</summary>
        public KeyControl kKey => Key("k");

        /// <summary>The l key.</summary>
        public KeyControl lKey => Key("l");

        /// <summary>The m key.</summary>
        public KeyControl mKey => Key("m");

        /// <summary>The n key.</summary>
        public KeyControl nKey => Key("n");

        /// <summary>The o key.</summary>
        public KeyControl oKey => Key("o");

        /// <summary>The p key.</summary>
        public KeyControl pKey => Key("p");

        /// <summary>The q key.</summary>
        public KeyControl qKey => Key("q");

        /// <summary>The r key.</summary>
        public KeyControl rKey => Key("r");

        /// <summary>The s key.</summary>
        public KeyControl sKey => Key("s");

        /// <summary>The t key.</summary>
        public KeyControl tKey => Key("t");

        /// <summary>The u key.</summary>
        public KeyControl uKey => Key("u");

        /// <summary>The v key.</summary>
        public KeyControl vKey => Key("v");

        /// <summary>The w key.</summary>
        public KeyControl wKey => Key("w");

        /// <summary>The x key.</summary>
        public KeyControl xKey => Key("x");

        /// <summary>The y key.</summary>
        public KeyControl yKey => Key("y");

        /// <summary>The z key.</summary>
        public KeyControl zKey => Key("z");

        /// <summary>The digit0 key.</summary>
        public KeyControl digit0Key => Key("digit0");

        /// <summary>The digit1 key.</summary>
        public KeyControl digit1Key => Key("digit1");

        /// <summary>The digit2 key.</summary>
        public KeyControl digit2Key => Key("digit2");

        /// <summary>The digit3 key.</summary>
        public KeyControl digit3Key => Key("digit3");

        /// <summary>The digit4 key.</summary>
        public KeyControl digit4Key => Key("digit4");

        /// <summary>The digit5 key.</summary>
        public KeyControl digit5Key => Key("digit5");

        /// <summary>The digit6 key.</summary>
        public KeyControl digit6Key => Key("digit6");

        /// <summary>The digit7 key.</summary>
        public KeyControl digit7Key => Key("digit7");

        /// <summary>The digit8 key.</summary>
        public KeyControl digit8Key => Key("digit8");

        /// <summary>The digit9 key.</summary>
        public KeyControl digit9Key => Key("digit9");

        /// <summary>The f1 key.</summary>
        public KeyControl f1Key => Key("f1");

        /// <summary>The f2 key.</summary>
        public KeyControl f2Key => Key("f2");

        /// <summary>The f3 key.</summary>
        public KeyControl f3Key => Key("f3");

        /// <summary>The f4 key.</summary>
        public KeyControl f4Key => Key("f4");

        /// <summary>The f5 key.</summary>
        public KeyControl f5Key => Key("f5");

        /// <summary>The f6 key.</summary>
        public KeyControl f6Key => Key("f6");

        /// <summary>The f7 key.</summary>
        public KeyControl f7Key => Key("f7");

        /// <summary>The f8 key.</summary>
        public KeyControl f8Key => Key("f8");

        /// <summary>The f9 key.</summary>
        public KeyControl f9Key => Key("f9");

        /// <summary>The f10 key.</summary>
        public KeyControl f10Key => Key("f10");

        /// <summary>The f11 key.</summary>
        public KeyControl f11Key => Key("f11");

        /// <summary>The f12 key.</summary>
        public KeyControl f12Key => Key("f12");

        /// <summary>The space key.</summary>
        public KeyControl spaceKey => Key("space");

        /// <summary>The enter key.</summary>
        public KeyControl enterKey => Key("enter");

        /// <summary>The escape key.</summary>
        public KeyControl escapeKey => Key("escape");

        /// <summary>The tab key.</summary>
        public KeyControl tabKey => Key("tab");

        /// <summary>The backspace key.</summary>
        public KeyControl backspaceKey => Key("backspace");

        /// <summary>The leftArrow key.</summary>
        public KeyControl leftArrowKey => Key("leftArrow");

        /// <summary>The rightArrow key.</summary>
        public KeyControl rightArrowKey => Key("rightArrow");

        /// <summary>The upArrow key.</summary>
        public KeyControl upArrowKey => Key("upArrow");

        /// <summary>The downArrow key.</summary>
        public KeyControl downArrowKey => Key("downArrow");

        /// <summary>The leftShift key.</summary>
        public KeyControl leftShiftKey => Key("leftShift");

        /// <summary>The rightShift key.</summary>
        public KeyControl rightShiftKey => Key("rightShift");

        /// <summary>The leftCtrl key.</summary>
        public KeyControl leftCtrlKey => Key("leftCtrl");

        /// <summary>The rightCtrl key.</summary>
        public KeyControl rightCtrlKey => Key("rightCtrl");

        /// <summary>The leftAlt key.</summary>
        public KeyControl leftAltKey => Key("leftAlt");

        /// <summary>The rightAlt key.</summary>
        public KeyControl rightAltKey => Key("rightAlt");

        /// <summary>The delete key.</summary>
        public KeyControl deleteKey => Key("delete");

        /// <summary>The home key.</summary>
        public KeyControl homeKey => Key("home");

        /// <summary>The end key.</summary>
        public KeyControl endKey => Key("end");

        /// <summary>The pageUp key.</summary>
        public KeyControl pageUpKey => Key("pageUp");

        /// <summary>The pageDown key.</summary>
        public KeyControl pageDownKey => Key("pageDown");

        /// <summary>The minus key.</summary>
        public KeyControl minusKey => Key("minus");

        /// <summary>The equals key.</summary>
        public KeyControl equalsKey => Key("equals");

        /// <summary>The slash key.</summary>
        public KeyControl slashKey => Key("slash");

        /// <summary>The backquote key.</summary>
        public KeyControl backquoteKey => Key("backquote");
    }
}
