using UnityEngine;

namespace Seldemex.Utilities
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Math.UnscaledLerp as an extension: frame-rate independent smoothing on unscaled time.
        /// </summary>
        public static Vector2 UnscaledLerp(this Vector2 a, Vector2 b, float t)
        {
            return Math.UnscaledLerp(a, b, t);
        }
    }
}
