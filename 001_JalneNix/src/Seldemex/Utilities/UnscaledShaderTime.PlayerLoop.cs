namespace Seldemex.Utilities
{
    public static partial class UnscaledShaderTime
    {
        /// <summary>
        /// Marks the player-loop step that sets _UnscaledTime.
        /// </summary>
        public struct UnscaledShaderTimeUpdate
        {
        }
    }
}
