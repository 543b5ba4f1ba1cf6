/*
 * Lists the screen resolutions the game accepts and applies one from a DisplaySettingsSet, using a
 * 640x360 base size as the unit. Fullscreen candidates come from the display's supported modes.
 * Windowed candidates are whole multiples of the base that fit the system resolution. Set checks
 * the requested size against the list for its mode and only then calls Screen.SetResolution. The
 * manager registers itself as a subsystem but keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalneNix
{
    public class ScreenManager : ISubsystem, IDebugMenuPage
    {
        private static readonly int baseWidth = 640;
        private static readonly int baseHeight = 360;

        private static readonly bool allowCropping = true;

        private static float BaseRatio => baseWidth / (float)baseHeight;

        public static IEnumerable<Vector2Int> FullscreenResolutions =>
            Screen.resolutions
                .Where(r =>
                {
                    // With cropping allowed, a mode passes if it is at least 640x360 in both axes,
                    // for example 1366x768.
                    if (allowCropping)
                    {
                        return r.width >= baseWidth && r.height >= baseHeight;
                    }
                    else
                    {
                        // Without cropping, a 16:9 mode must be an exact multiple of the base in
                        // both axes. A narrower mode only needs a multiple width, and a wider one
                        // only a multiple height. For example, 2560x1080 passes because 1080 is 3
                        // × 360.
                        var currentRatio = r.width / (float)r.height;

                        if (Mathf.Approximately(currentRatio, BaseRatio))
                            return r.width % baseWidth == 0 && r.height % baseHeight == 0;
                        if (currentRatio < BaseRatio)
                            return r.width % baseWidth == 0;
                        return r.height % baseHeight == 0;
                    }
                })
                .Select(r => new Vector2Int(r.width, r.height))
                .Distinct();

        public static IEnumerable<Vector2Int> WindowedResolutions
        {
            get
            {
                var display = Display.main;

                var width = display.systemWidth;
                var height = display.systemHeight;

                // These logs run each time the sequence is enumerated, not when the property is
                // read, because the getter is a lazy iterator.
                Debug.Log($"[ScreenManager] Rendering resolution: ({display.renderingWidth}x{display.renderingHeight})");
                Debug.Log($"[ScreenManager] System resolution: ({display.systemWidth}x{display.systemHeight})");
    
                var baseSize = new Vector2Int(baseWidth, baseHeight);

                var size = baseSize;

                // The do-while always yields the base size first, even on a smaller display, and
                // then adds one base size per step while both axes fit. For example, a 1920x1200
                // display gives 640x360, 1280x720 and 1920x1080, then stops at 2560x1440.
                do
                {
                    yield return size;
                    size += baseSize;

                } while (size.x <= width && size.y <= height);
            }
        }

        public static bool Set(DisplaySettingsSet set)
        {
            Debug.Log($"[ScreenManager] Set {set.Width}x{set.Height} {set.FullScreenMode}");
            
            // 有効ではない解像度指定
            if (set.FullScreenMode == FullScreenMode.ExclusiveFullScreen)
            {
                // Only ExclusiveFullScreen is matched against the supported display modes. Every
                // other mode, including borderless and windowed, is matched against the windowed
                // multiples.
                if (!FullscreenResolutions.Any(r => r.x == set.Width && r.y == set.Height)) return false;
            }
            else
            {
                if (!WindowedResolutions.Any(r => r.x == set.Width && r.y == set.Height)) return false;
            }
            
            Screen.SetResolution(set.Width, set.Height, set.FullScreenMode);
            return true;
        }

        public void RegisterSystem()
        {
            this.Register();
        }

        public void InitializeSystem()
        {
            // 何もしない
        }

        public void DisposeSystem()
        {
            // 何もしない
        }

        public string DebugMenuPageName => "ScreenManager";

        public void OnDebugMenuGUI()
        {
        }
    }

    /// <summary>
    /// アプリケーションのディスプレイ設定
    /// </summary>
    public struct DisplaySettingsSet
    {
        /// <summary>
        /// Two sets are equal when mode, width and height all match, and GetHashCode combines the
        /// same three values, so it stays consistent with Equals.
        /// </summary>
        public bool Equals(DisplaySettingsSet other)
        {
            return FullScreenMode == other.FullScreenMode && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is DisplaySettingsSet other && Equals(other);
        }

        // ReSharper disable once NonReadonlyMemberInGetHashCode
        public override int GetHashCode() => HashCode.Combine((int)FullScreenMode, Width, Height);

        public FullScreenMode FullScreenMode { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public DisplaySettingsSet(FullScreenMode fullScreenMode, int width, int height)
        {
            FullScreenMode = fullScreenMode;
            Width = width;
            Height = height;
        }
    }
}
