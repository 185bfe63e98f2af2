// Stand-in for the Unity engine: Time, driven by the frames the player loop runs (not the wall clock).
namespace UnityEngine
{
    public static class Time
    {
        private const double FrameStep = 1.0 / 60.0;
        private const double FixedStep = 0.02;

        private static int _frameCount;
        private static int _fixedSteps;
        private static bool _inFixedStep;

        /// <summary>The number of frames begun so far (1 during the first frame).</summary>
        public static int frameCount => _frameCount;

        /// <summary>Seconds at the start of this frame; the fixed step's time inside FixedUpdate.</summary>
        public static float time => (float)(_inFixedStep ? _fixedSteps * FixedStep : _frameCount * FrameStep);

        public static float deltaTime => (float)(_inFixedStep ? FixedStep : FrameStep);

        public static float realtimeSinceStartup => (float)(_frameCount * FrameStep);

        internal static void BeginFrame()
        {
            _frameCount++;
        }

        internal static bool NextFixedStepDue()
        {
            return (_fixedSteps + 1) * FixedStep <= _frameCount * FrameStep + 1e-9;
        }

        internal static void BeginFixedStep()
        {
            _fixedSteps++;
            _inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            _inFixedStep = false;
        }

        internal static void ResetState()
        {
            _frameCount = 0;
            _fixedSteps = 0;
            _inFixedStep = false;
        }
    }
}
