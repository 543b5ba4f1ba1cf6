/*
 * Caches the file name, without folder or extension, of every scene in the build settings. The
 * cache is filled on the first query and is not refreshed afterwards. Lookups by name or by build
 * index then read that cached array.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace JalneNix
{
    public static class BuiltinSceneRegistry
    {
        static bool isInitialized;
        static string[] registeredScenes;

        /// <summary>
        /// The flag is set before the array is filled, so later calls return at once and reuse the
        /// same array.
        /// </summary>
        public static void ForceInitialized()
        {
            if (isInitialized) return;
            isInitialized = true;

            var sceneCount = SceneManager.sceneCountInBuildSettings;
            registeredScenes = new string[sceneCount];
            for (var i = 0; i < sceneCount; i++)
            {
                registeredScenes[i] = System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i));
            }
        }

        public static bool Contains(string sceneName)
        {
            ForceInitialized();
            return registeredScenes.Contains(sceneName);
        }

        public static bool Contains(int index)
        {
            ForceInitialized();
            // Only compares against the scene count: with 3 scenes, index 2 gives true and 3 gives
            // false.
            return index < registeredScenes.Length;
        }

        public static int GetIndex(string sceneName)
        {
            ForceInitialized();
            // Returns -1 for an unknown name; if two scenes share a file name, the lower build
            // index wins.
            return System.Array.IndexOf(registeredScenes, sceneName);
        }

        public static IEnumerable<string> GetEntries()
        {
            ForceInitialized();
            return registeredScenes;
        }
    }
}
