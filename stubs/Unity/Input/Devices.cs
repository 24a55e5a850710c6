// Stand-in for the Unity Input System: Keyboard, Mouse and their controls, set by stand-in-only calls.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    // Clears "this frame" state when an engine frame ends; fresh devices on Engine.Reset.
    internal static class InputFrame
    {
        internal static Keyboard keyboard = new Keyboard();
        internal static Mouse mouse = new Mouse();
        private static readonly List<Action> clears = new List<Action>();

        static InputFrame()
        {
            Engine.FrameEnded += () =>
            {
                var pending = clears.ToArray();
                clears.Clear();
                foreach (var clear in pending) clear();
            };
            Engine.Resetting += () =>
            {
                clears.Clear();
                keyboard = new Keyboard();
                mouse = new Mouse();
            };
        }

        internal static void Mark(Action clear) => clears.Add(clear);
    }

    public class Keyboard
    {
        /// <summary>
        /// Never null here, whereas Unity's Keyboard.current is null when no keyboard is present.
        /// </summary>
        public static Keyboard current => InputFrame.keyboard;
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
    }

    public class Mouse
    {
        /// <summary>
        /// Never null here, whereas Unity's Mouse.current is null when no mouse is present.
        /// </summary>
        public static Mouse current => InputFrame.mouse;
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control(false);
        public Vector2Control delta { get; } = new Vector2Control(true);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        // Stand-in only: Press and Release.
        public void Press()
        {
            if (isPressed) return;
            isPressed = wasPressedThisFrame = true;
            InputFrame.Mark(() => wasPressedThisFrame = false);
        }

        public void Release() => isPressed = false;
    }

    public class KeyControl : ButtonControl { }

    // A per-frame control (mouse delta) falls back to zero when the frame ends.
    public class Vector2Control
    {
        private readonly bool perFrame;
        private Vector2 value;

        internal Vector2Control(bool perFrame) { this.perFrame = perFrame; }

        public Vector2 ReadValue() => value;

        // Stand-in only.
        public void Set(Vector2 newValue)
        {
            value = newValue;
            if (perFrame) InputFrame.Mark(() => value = Vector2.zero);
        }
    }
}
