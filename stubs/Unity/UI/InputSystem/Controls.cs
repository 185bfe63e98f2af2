// Stand-in for the Unity engine: input controls (buttons, keys, the primary touch), frame-stamped.
namespace UnityEngine.InputSystem.Controls
{
    /// <summary>
    /// A button's state. The host changes it between frames; the change belongs to the frame run
    /// next, so the "this frame" edges are true all through that one frame.
    /// </summary>
    public class ButtonControl
    {
        private bool _pressed;
        private int _pressFrame = -1;
        private int _releaseFrame = -1;

        public bool isPressed => _pressed;

        public bool wasPressedThisFrame => _pressFrame == Time.frameCount;

        public bool wasReleasedThisFrame => _releaseFrame == Time.frameCount;

        internal void Set(bool down)
        {
            if (down == _pressed)
            {
                return;
            }
            _pressed = down;
            if (down)
            {
                _pressFrame = InputFrames.Next;
            }
            else
            {
                _releaseFrame = InputFrames.Next;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    /// <summary>One finger: its press is down while it touches, released on the frame it lifts.</summary>
    public class TouchControl
    {
        public ButtonControl press { get; } = new ButtonControl();

        public bool isInProgress => press.isPressed;

        internal void Set(bool down)
        {
            press.Set(down);
        }
    }
}
