using System;

namespace Ixrolor
{
    /// <summary>
    /// Ends a subscription on Dispose; onDisposed runs once.
    /// </summary>
    public class SubscriptionHandle : IDisposable
    {
        private Action onDisposed;

        public SubscriptionHandle(Action onDisposed)
        {
            this.onDisposed = onDisposed;
        }

        public void Dispose()
        {
            var action = onDisposed;
            onDisposed = null;
            action?.Invoke();
        }
    }
}
