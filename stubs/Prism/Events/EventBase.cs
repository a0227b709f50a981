// Stand-in for Prism's EventBase: the base of the events an EventAggregator hands out.
using System.Threading;

namespace Prism.Events
{
    public abstract class EventBase
    {
        internal SynchronizationContext Context { get; set; }
    }
}
