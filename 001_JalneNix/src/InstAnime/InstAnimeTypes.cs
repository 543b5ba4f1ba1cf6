namespace InstAnime
{
    public interface IEaser
    {
        /// <summary>
        /// Maps animation progress t to an eased progress that is passed to Lerp.
        /// </summary>
        float Ease(float t);
    }

    public interface IValueAnimator<TValue>
    {
        TValue Lerp(TValue from, TValue to, float t);
    }

    /// <summary>
    /// A separate type from JalneNix.UpdateMode despite the same members, so the two are not
    /// interchangeable.
    /// </summary>
    public enum UpdateMode
    {
        Scaled,
        Unscaled
    }
}
