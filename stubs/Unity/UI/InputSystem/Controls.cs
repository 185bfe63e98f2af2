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

    public class TouchPhaseControl
    {
        private readonly TouchControl _touch;

        internal TouchPhaseControl(TouchControl touch)
        {
            _touch = touch;
        }

        public TouchPhase value => _touch.Phase;
    }

    /// <summary>
    /// One finger: Began on the frame it touches, Stationary while held, Ended from the frame it
    /// lifts until the next touch.
    /// </summary>
    public class TouchControl
    {
        private bool _down;
        private bool _everDown;
        private int _beganFrame = -1;

        internal TouchControl()
        {
            phase = new TouchPhaseControl(this);
        }

        public TouchPhaseControl phase { get; }

        public bool isInProgress => _down;

        internal TouchPhase Phase
        {
            get
            {
                if (_down)
                {
                    return Time.frameCount <= _beganFrame ? TouchPhase.Began : TouchPhase.Stationary;
                }
                return _everDown ? TouchPhase.Ended : TouchPhase.None;
            }
        }

        internal void Set(bool down)
        {
            if (down == _down)
            {
                return;
            }
            _down = down;
            _everDown = true;
            if (down)
            {
                _beganFrame = InputFrames.Next;
            }
        }
    }
}
