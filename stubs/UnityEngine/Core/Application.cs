// Stand-in for UnityEngine.Application: settable data paths, Quit ends the stand-in loop.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static string s_StreamingAssetsPath;
        private static string s_DataPath;

        public static event Action quitting;

        public static string persistentDataPath => s_PersistentDataPath ??= Folder("persistent");
        public static string dataPath => s_DataPath ??= Folder("Data");
        public static string temporaryCachePath => Folder("cache");
        public static string streamingAssetsPath => s_StreamingAssetsPath ??= FindStreamingAssets();

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused => true;
        public static bool isBatchMode => true;
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static string version => "1.0";
        public static string unityVersion => "2021.3.0f1";
        public static string productName => "JalneNix";
        public static string companyName => "DefaultCompany";
        public static string identifier => "com.DefaultCompany.JalneNix";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Japanese;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            if (Engine.Quitting) return;
            Engine.Quitting = true;
            try
            {
                quitting?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void OpenURL(string url) => Debug.Log($"OpenURL: {url}");

        private static string Folder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "UnityStandIn", name);
            Directory.CreateDirectory(path);
            return path;
        }

        // <repo>/001_JalneNix/StreamingAssets, found by walking up from the program's folder.
        private static string FindStreamingAssets()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "001_JalneNix");
                if (Directory.Exists(candidate)) return Path.Combine(candidate, "StreamingAssets");
            }
            return Folder("StreamingAssets");
        }
    }
}
