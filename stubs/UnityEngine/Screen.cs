// Stand-in for the Unity engine's Screen (engine not available here): a landscape device, 1280 x 720 unless the player says otherwise.
namespace UnityEngine {

    public struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen {
        static int _width = 1280, _height = 720;

        internal static void SetSize(int w, int h) { _width = w; _height = h; }

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        public static float dpi { get; set; } = 320f;
        public static bool fullScreen { get; set; } = true;
        public static bool showCursor { get; set; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static ScreenOrientation orientation {
            // Orientation comes only from the stored size, so it never reports LandscapeRight or
            // PortraitUpsideDown, and setting it swaps width and height at once, whereas Unity
            // follows the device.
            get { return _width >= _height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; }
            set {
                bool portrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
                bool isPortrait = _height > _width;
                if (value != ScreenOrientation.AutoRotation && value != ScreenOrientation.Unknown && portrait != isPortrait) SetSize(_height, _width);
            }
        }

        public static Resolution currentResolution { get { return new Resolution { width = _width, height = _height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }

        public static void SetResolution(int width, int height, bool fullscreen) { SetSize(width, height); fullScreen = fullscreen; }
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) { SetResolution(width, height, fullscreen); }
    }
}
