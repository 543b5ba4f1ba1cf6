/*
 * Saves a display setting set (full screen mode, width, height) to PlayerPrefs under three keys
 * and restores it through ScreenManager. RestoreSettings applies the stored set; if any key is
 * missing or ScreenManager.Set returns false, it builds a fallback from the current screen and
 * ScreenManager's resolution lists, applies it and saves it. Get returns the stored or fallback
 * set without applying anything.
 */
using System.Linq;
using UnityEngine;

namespace JalneNix
{
    public class GraphicsSettings : MonoBehaviour
    {
        private static readonly string DisplaySettingsSetDomain =
            "JalneNix.GraphicsSettings.DisplaySettingsSet";

        /// <summary>
        /// Keys look like "JalneNix.GraphicsSettings.DisplaySettingsSet.Width".
        /// </summary>
        private static string k_DisplaySettingsSetFullScreenMode =>
            $"{DisplaySettingsSetDomain}.{nameof(DisplaySettingsSet.FullScreenMode)}";

        private static string k_DisplaySettingsSetWidth =>
            $"{DisplaySettingsSetDomain}.{nameof(DisplaySettingsSet.Width)}";

        private static string k_DisplaySettingsSetHeight =>
            $"{DisplaySettingsSetDomain}.{nameof(DisplaySettingsSet.Height)}";

        private void Start()
        {
        }

        public static void RestoreSettings()
        {
            // Short-circuits: ScreenManager.Set runs only when all three keys were found.
            if (!TryGetSettings(out var set) || !ScreenManager.Set(set))
            {
                Set(GetFallbackSet(), true);
            }
        }

        /// <summary>
        /// Always saves the set; with withSetResolution false it is not applied, and
        /// ScreenManager.Set's result is ignored either way.
        /// </summary>
        public static void Set(DisplaySettingsSet set, bool withSetResolution = false)
        {
            if (withSetResolution) ScreenManager.Set(set);

            SetSettings(set);
        }

        public static DisplaySettingsSet Get()
        {
            if (TryGetSettings(out var set)) return set;

            return GetFallbackSet();
        }

        private static DisplaySettingsSet GetFallbackSet()
        {
            // An empty FullscreenResolutions yields default from LastOrDefault, so exclusive full
            // screen then falls through to the windowed list.
            if (Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen)
            {
                var fullscreenResolution = ScreenManager.FullscreenResolutions.LastOrDefault();
                if (fullscreenResolution != default)
                {
                    return new DisplaySettingsSet(FullScreenMode.ExclusiveFullScreen, fullscreenResolution.x,
                        fullscreenResolution.y);
                }
            }

            // WindowedResolutions must be non-empty, since Last throws on an empty sequence; the
            // current full screen mode is kept as it is.
            var windowedResolution = ScreenManager.WindowedResolutions.Last();
            return new DisplaySettingsSet(Screen.fullScreenMode, windowedResolution.x, windowedResolution.y);
        }

        private static void SetSettings(DisplaySettingsSet set)
        {
            PlayerPrefs.SetInt(k_DisplaySettingsSetFullScreenMode, (int)set.FullScreenMode);
            PlayerPrefs.SetInt(k_DisplaySettingsSetWidth, set.Width);
            PlayerPrefs.SetInt(k_DisplaySettingsSetHeight, set.Height);
        }

        private static bool TryGetSettings(out DisplaySettingsSet set)
        {
            set = default;

            // A set counts as stored only when all three keys exist; a partial save returns false
            // with set left default.
            if (!PlayerPrefs.HasKey(k_DisplaySettingsSetFullScreenMode) ||
                !PlayerPrefs.HasKey(k_DisplaySettingsSetWidth) ||
                !PlayerPrefs.HasKey(k_DisplaySettingsSetHeight))
            {
                return false;
            }

            set.FullScreenMode = (FullScreenMode)PlayerPrefs.GetInt(k_DisplaySettingsSetFullScreenMode);
            set.Width = PlayerPrefs.GetInt(k_DisplaySettingsSetWidth);
            set.Height = PlayerPrefs.GetInt(k_DisplaySettingsSetHeight);

            return true;
        }
    }
}
