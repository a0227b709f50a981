/*
 * Delivers typed signals over a Prism event aggregator, filtered by scope. Each signal type T maps
 * to a private PubSubEvent, and every subscription carries a filter that asks Reaches whether the
 * current publisher may reach it. Send records the publishing manager and its level in
 * thread-static fields while the aggregator publishes, and Reaches reads them. A static list of
 * weak references to each aggregator seen lets a Global publish reach all of them. Dispose
 * releases every token taken by Subscribe.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.Common.Wpf.Prism
{
    /// <summary>
    /// Typed signals over the event aggregator. Publish without a scope reaches only this manager's
    /// subscribers.
    /// </summary>
    public class SignalManager : IDisposable
    {
        /// <summary>
        /// Weak references keep this static registry from holding aggregators alive; dead entries
        /// are pruned when a manager is constructed and skipped when publishing.
        /// </summary>
        private static readonly List<WeakReference<IEventAggregator>> aggregators = new List<WeakReference<IEventAggregator>>();

        /// <summary>
        /// Thread-static, so a publish on one thread never sees the publisher of a concurrent
        /// publish on another.
        /// </summary>
        [ThreadStatic]
        private static SignalManager publisher;
        [ThreadStatic]
        private static int publishLevel;

        private readonly IEventAggregator aggregator;
        private readonly string moduleKey;
        private readonly List<SubscriptionToken> tokens = new List<SubscriptionToken>();
        private volatile bool disposed;

        public SignalManager(IEventAggregator aggregator, string moduleKey = null)
        {
            this.aggregator = aggregator;
            this.moduleKey = moduleKey;
            lock (aggregators)
            {
                // Prunes dead entries, then registers the aggregator only once, compared by
                // reference.
                aggregators.RemoveAll(w => !w.TryGetTarget(out _));
                if (!aggregators.Exists(w => w.TryGetTarget(out var a) && ReferenceEquals(a, aggregator)))
                {
                    aggregators.Add(new WeakReference<IEventAggregator>(aggregator));
                }
            }
        }

        public SubscriptionToken Subscribe<T>(Action<T> handler, EventPubSubScope scope = EventPubSubScope.ModuleOnly, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        {
            int level = (int)scope;
            // The filter ignores the payload and judges only which manager publishes and how
            // widely.
            var token = this.aggregator.GetEvent<SignalEvent<T>>().Subscribe(handler, threadOption, keepSubscriberReferenceAlive, _ => Reaches(level));
            lock (this.tokens)
            {
                this.tokens.Add(token);
            }
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            if (token == null)
            {
                return;
            }
            lock (this.tokens)
            {
                this.tokens.Remove(token);
            }
            token.Dispose();
        }

        /// <summary>
        /// Publishes to the subscribers of this manager (the view model and its UI items).
        /// </summary>
        public void Publish<T>(T signal)
        {
            Send(signal, 0, new[] { this.aggregator });
        }

        public void Publish<T>(T signal, EventPubSubScope scope)
        {
            IEventAggregator[] targets = { this.aggregator };
            if (scope == EventPubSubScope.Global)
            {
                lock (aggregators)
                {
                    var live = new List<IEventAggregator>();
                    foreach (var w in aggregators)
                    {
                        if (w.TryGetTarget(out var a))
                        {
                            live.Add(a);
                        }
                    }
                    targets = live.ToArray();
                }
            }
            Send(signal, (int)scope, targets);
        }

        private void Send<T>(T signal, int level, IEventAggregator[] targets)
        {
            if (this.disposed)
            {
                return;
            }
            // Saving and restoring in finally lets a handler publish a nested signal without
            // losing the outer publisher and level, even if a handler throws.
            var previous = publisher;
            var previousLevel = publishLevel;
            try
            {
                foreach (var a in targets)
                {
                    publisher = this;
                    publishLevel = level;
                    a.GetEvent<SignalEvent<T>>().Publish(signal);
                }
            }
            finally
            {
                publisher = previous;
                publishLevel = previousLevel;
            }
        }

        /// <summary>
        /// Whether the signal now being published reaches a subscriber of this manager with the
        /// given scope level.
        /// </summary>
        private bool Reaches(int subscriberLevel)
        {
            var p = publisher;
            if (p == null || this.disposed)
            {
                return false;
            }
            // Distance is 0 for the same manager, ModuleOnly for another manager on this
            // aggregator with the same module key, Application for a different key, and Global for
            // another aggregator. The comparisons take a larger scope value as a wider reach: a
            // publish with Application reaches a manager of another module only if that manager
            // also subscribed with Application or wider.
            int distance = ReferenceEquals(p, this) ? 0
                : !ReferenceEquals(p.aggregator, this.aggregator) ? (int)EventPubSubScope.Global
                : string.Equals(p.moduleKey, this.moduleKey) ? (int)EventPubSubScope.ModuleOnly
                : (int)EventPubSubScope.Application;
            return distance <= publishLevel && distance <= subscriberLevel;
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }
            // Set first, so Send and Reaches refuse work at once; tokens are copied under the lock
            // and disposed outside it.
            this.disposed = true;
            SubscriptionToken[] all;
            lock (this.tokens)
            {
                all = this.tokens.ToArray();
                this.tokens.Clear();
            }
            foreach (var t in all)
            {
                t.Dispose();
            }
        }

        /// <summary>
        /// Private, so only this class can get or publish these events, and every delivery goes
        /// through Send's context.
        /// </summary>
        private sealed class SignalEvent<T> : PubSubEvent<T>
        {
        }
    }
}
