// Stand-in for Prism's SubscriptionToken: identifies a subscription; disposing it unsubscribes.
using System;

namespace Prism.Events
{
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            this.unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            this.unsubscribe?.Invoke(this);
            this.unsubscribe = null;
        }
    }
}
