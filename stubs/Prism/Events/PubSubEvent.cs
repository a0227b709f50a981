// Stand-in for Prism's PubSubEvent<T>: subscribe (weakly unless kept alive, filtered), publish on
// the publisher's thread, unsubscribe by token.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    /// <summary>
    /// Publish drops subscriptions whose target has been collected and keeps those whose filter
    /// passes. It then calls them in subscription order after releasing the lock, working from a
    /// copied list, so a subscriber may subscribe or unsubscribe while it is being called.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread,
            bool keepSubscriberReferenceAlive = false, Predicate<TPayload> filter = null)
        {
            var s = new Subscription(action, keepSubscriberReferenceAlive, filter) { Token = new SubscriptionToken(this.Unsubscribe) };
            lock (this.subscriptions)
            {
                this.subscriptions.Add(s);
            }
            return s.Token;
        }

        public void Publish(TPayload payload)
        {
            var calls = new List<Action<TPayload>>();
            lock (this.subscriptions)
            {
                for (int i = this.subscriptions.Count - 1; i >= 0; i--)
                {
                    Action<TPayload> a = this.subscriptions[i].GetAction();
                    if (a == null)
                    {
                        this.subscriptions.RemoveAt(i);
                    }
                    else if (this.subscriptions[i].Filter?.Invoke(payload) ?? true)
                    {
                        calls.Insert(0, a);
                    }
                }
            }
            foreach (var action in calls)
            {
                action(payload);
            }
        }

        private void Unsubscribe(SubscriptionToken token)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> strong;
            private readonly WeakReference target;
            private readonly MethodInfo method;

            public Subscription(Action<TPayload> action, bool keepAlive, Predicate<TPayload> filter)
            {
                if (keepAlive || action.Target == null)
                {
                    this.strong = action;
                }
                else
                {
                    this.target = new WeakReference(action.Target);
                    this.method = action.Method;
                }
                this.Filter = filter;
            }

            public SubscriptionToken Token { get; set; }
            public Predicate<TPayload> Filter { get; }

            public Action<TPayload> GetAction()
            {
                if (this.strong != null)
                {
                    return this.strong;
                }
                object t = this.target.Target;
                return t == null ? null : (Action<TPayload>)this.method.CreateDelegate(typeof(Action<TPayload>), t);
            }
        }
    }
}
