/*
 * Restores graphics settings when the application loads; a helper can snap the screen to 16:9 with
 * a width that is a multiple of 640.
 */
using JalneNix;
using UnityEngine;

public class GameInitializer{
    
    [RuntimeInitializeOnLoadMethod]
    private static void OnRuntimeMethodLoad()
        {
            // アプリケーション起動時の呼び出しになる
            GraphicsSettings.RestoreSettings();
        }

        private static void AdjustScreenSize()
        {
            float w = Screen.width;
            float h = Screen.height;

            bool overWide = true;
            // Compares the height with the 16:9 height for this width; e.g. 2560x1080 is wider, so
            // its width becomes 1920.
            if (!Mathf.Approximately(h, w/16*9 ))
            {
                if (h < w/16*9)
                {
                    w = h /9*16;
                    overWide = false;
                }
                else if (h > w/16*9)
                {
                    //high
                    overWide = false;
                }
            }

            int widthInt = Mathf.RoundToInt(w);
            int heightInt = widthInt / 16 * 9;

            // Rounds width down to a multiple of 640; e.g. 1500 becomes 1280 with height 720.
            if (widthInt % 640 != 0)
            {
                overWide = false;
                widthInt = widthInt / 640 * 640;
                heightInt = widthInt / 16 * 9;
            }
            
            // Only an exact 16:9 width that is already a multiple of 640 is left unchanged.
            if (!overWide) Screen.SetResolution(widthInt, heightInt, Screen.fullScreen);
        }
}
