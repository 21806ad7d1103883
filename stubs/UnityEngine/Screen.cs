// Stand-in for Unity's Screen (and Resolution, SleepTimeout): a virtual display of HostSettings screen.width x
// screen.height (default 1280x720); SetResolution changes it; nothing is shown.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        static int? s_width, s_height;

        public static int width => s_width ?? HostSettings.GetInt("screen.width", 1280);
        public static int height => s_height ?? HostSettings.GetInt("screen.height", 720);
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

        /// <summary>
        /// Takes effect at once, whereas Unity applies a resolution change when the current frame
        /// ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width; s_height = height; fullScreen = fullscreen;
        }
    }
}
