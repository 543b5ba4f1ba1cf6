/*
 * Event playing options with two added flags, both on by default: freezing the game sequence and
 * controlling HUD visibility.
 */
using Ixrolor;

namespace JalneNix.Ixrolor
{
    public class JalneNixEventPlayingOption : EventPlayingOption
    {
        public bool FreezeGameSequence { get; set; } = true;
        public bool ControlHudVisibility { get; set; } = true;

        public JalneNixEventPlayingOption(EventScriptAsset script) : base(script)
        {
        }

        public JalneNixEventPlayingOption(EventScript script) : base(script)
        {
        }
    }
}
