// Stands in for UnityEngine.Application: the host sets persistentDataPath, and LoadLevel loads at the end of the frame.
namespace UnityEngine
{
    public static class Application
    {
        private static string _persistentDataPath;

        public static int targetFrameRate { get; set; }

        public static string loadedLevelName { get; internal set; }

        public static string persistentDataPath
        {
            get { return _persistentDataPath; }
            set
            {
                _persistentDataPath = value;
                PlayerPrefs.Load();
            }
        }

        public static void Quit()
        {
            Engine.Quit();
        }

        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
