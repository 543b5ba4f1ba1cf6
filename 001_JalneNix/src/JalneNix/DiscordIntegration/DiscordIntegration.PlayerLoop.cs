namespace JalneNix.DiscordIntegration
{
    public static partial class DiscordIntegration
    {
        /// <summary>
        /// Marks the player-loop step that runs the Discord callbacks.
        /// </summary>
        public struct DiscordCallbackUpdate
        {
        }
    }
}
