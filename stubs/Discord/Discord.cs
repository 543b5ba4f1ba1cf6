// Stand-in for the Discord GameSDK (Discord client, CreateFlags, ActivityManager, Activity): the client always starts, activities are kept and answered Ok.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum Result
    {
        Ok = 0
    }

    public enum CreateFlags
    {
        NoRequireDiscord = 1
    }

    public struct ActivityAssets
    {
        public string LargeImage;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityAssets Assets;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        private readonly Discord client;
        private Activity activity;

        internal ActivityManager(Discord client) => this.client = client;

        // As the SDK: the callback runs from a later RunCallbacks.
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            this.activity = activity;
            // The result is always Ok, whatever the SDK would report.
            client.Pending.Enqueue(() => callback?.Invoke(Result.Ok));
        }
    }

    public class Discord : IDisposable
    {
        internal readonly Queue<Action> Pending = new Queue<Action>();
        private readonly ActivityManager activityManager;

        /// <summary>
        /// Both arguments are ignored and creation never fails, unlike the SDK, which connects
        /// using them.
        /// </summary>
        public Discord(long clientId, ulong flags)
        {
            activityManager = new ActivityManager(this);
        }

        public ActivityManager GetActivityManager() => activityManager;

        public void RunCallbacks()
        {
            while (Pending.Count > 0) Pending.Dequeue().Invoke();
        }

        public void Dispose() => Pending.Clear();
    }
}
