// Stand-in for the Unity engine: the input devices (keyboard, mouse, touchscreen) the host drives.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None,
        Space,
        Escape,
    }

    /// <summary>
    /// The frame a change made now belongs to: the host changes input between frames, and the frame
    /// loop counts Time.frameCount up at the start of each frame.
    /// </summary>
    internal static class InputFrames
    {
        internal static int Next => Time.frameCount + 1;
    }

    public class InputDevice
    {
        private static int _lastId;

        public int deviceId { get; } = ++_lastId;
    }

    /// <summary>Always present. Stand-in only: the host presses and releases keys with SetKey.</summary>
    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> _keys = new Dictionary<Key, KeyControl>();

        public static Keyboard current { get; } = new Keyboard();

        public KeyControl spaceKey => GetKey(Key.Space);

        public void SetKey(Key key, bool down)
        {
            GetKey(key).Set(down);
        }

        internal KeyControl GetKey(Key key)
        {
            if (!_keys.TryGetValue(key, out var control))
            {
                control = new KeyControl();
                _keys.Add(key, control);
            }
            return control;
        }
    }

    /// <summary>Always present. Stand-in only: the host presses and releases the left button with SetButton.</summary>
    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();

        public void SetButton(bool down)
        {
            leftButton.Set(down);
        }
    }

    /// <summary>Always present. Stand-in only: the host puts a finger down and lifts it with SetTouch.</summary>
    public class Touchscreen : InputDevice
    {
        public static Touchscreen current { get; } = new Touchscreen();

        public TouchControl primaryTouch { get; } = new TouchControl();

        public void SetTouch(bool down)
        {
            primaryTouch.Set(down);
        }
    }
}
