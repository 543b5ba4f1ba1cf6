// Stand-in for UniRx.Scheduler and IScheduler: the main-thread schedulers, which callers only pass to Timer/Interval.
namespace UniRx
{
    public interface IScheduler
    {
    }

    public static class Scheduler
    {
        /// <summary>Counts scaled time on the stand-in loop.</summary>
        public static IScheduler MainThread { get; } = new MainThreadScheduler(false);

        /// <summary>Counts unscaled time on the stand-in loop.</summary>
        public static IScheduler MainThreadIgnoreTimeScale { get; } = new MainThreadScheduler(true);

        internal sealed class MainThreadScheduler : IScheduler
        {
            public MainThreadScheduler(bool ignoreTimeScale)
            {
                IgnoreTimeScale = ignoreTimeScale;
            }

            public bool IgnoreTimeScale { get; }
        }
    }

    public enum FrameCountType
    {
        Update,
        EndOfFrame,
    }
}
