// Stand-in for Prism's EventAggregator: hands out one cached event object per event type.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEvent), out EventBase e))
                {
                    e = new TEvent();
                    this.events[typeof(TEvent)] = e;
                }
                return (TEvent)e;
            }
        }
    }
}
