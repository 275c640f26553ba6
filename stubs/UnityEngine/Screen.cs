// Stands in for UnityEngine.Screen: a 16:9 screen.
namespace UnityEngine
{
    /// <summary>
    /// Always reports a 1920 by 1080 screen.
    /// </summary>
    public static class Screen
    {
        public static int height
        {
            get { return currentResolution.height; }
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = 1920, height = 1080 }; }
        }
    }
}
