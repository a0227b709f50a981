// Stand-in for Prism's EventAggregator: caches one event per type; captures the creating thread's SynchronizationContext for UIThread subscribers.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEvent), out EventBase e))
                {
                    e = new TEvent { Context = this.context };
                    this.events[typeof(TEvent)] = e;
                }
                return (TEvent)e;
            }
        }
    }
}
