// Stand-in for Prism's IEventAggregator: hands out one event object per event type.
namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }
}
