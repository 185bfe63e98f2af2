// Stand-in for the Unity engine: Screen, ScreenOrientation, Resolution and RefreshRate; the host sets the size.
namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's orientation values are defined here, whereas Unity also has Portrait,
    /// PortraitUpsideDown and LandscapeRight.
    /// </summary>
    public enum ScreenOrientation
    {
        LandscapeLeft = 3,
        AutoRotation = 5
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;

        public override string ToString() => $"{width} x {height} @ {refreshRateRatio.value}Hz";
    }

    public static class Screen
    {
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;

        private static Resolution _display = MakeResolution(DefaultWidth, DefaultHeight);

        /// <summary>The window's (or in full screen the screen's) size in pixels.</summary>
        public static int width { get; private set; } = DefaultWidth;

        public static int height { get; private set; } = DefaultHeight;

        public static bool fullScreen { get; set; } = true;

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static bool autorotateToPortrait { get; set; } = true;

        public static bool autorotateToPortraitUpsideDown { get; set; } = true;

        public static bool autorotateToLandscapeLeft { get; set; } = true;

        public static bool autorotateToLandscapeRight { get; set; } = true;

        /// <summary>The display's resolution, as the host set it.</summary>
        public static Resolution currentResolution => _display;

        /// <summary>Stand-in only: the host sets the display and window size (a resize or rotation).</summary>
        public static void SetSize(int w, int h)
        {
            width = w;
            height = h;
            _display = MakeResolution(w, h);
        }

        /// <summary>
        /// The new size applies at once here, whereas Unity applies a resolution switch only when
        /// the current frame has finished.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
            fullScreen = fullscreen;
        }

        internal static void ResetState()
        {
            SetSize(DefaultWidth, DefaultHeight);
            fullScreen = true;
            orientation = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = true;
            autorotateToPortraitUpsideDown = true;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
        }

        /// <summary>
        /// The refresh rate is always 60 Hz in this stub, whereas Unity reports the display's real
        /// rate.
        /// </summary>
        private static Resolution MakeResolution(int w, int h)
        {
            return new Resolution
            {
                width = w,
                height = h,
                refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 }
            };
        }
    }
}
