namespace InstAnime
{
    /// <summary>
    /// Quintic ease-out: fast start, slow finish (1 - (1 - t)^5).
    /// </summary>
    public struct EPow5Out : IEaser
    {
        public float Ease(float t)
        {
            var u = 1f - t;
            return 1f - u * u * u * u * u;
        }
    }
}
