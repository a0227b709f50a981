// Stand-in for Prism's EventBase: the base of the events an EventAggregator hands out.
namespace Prism.Events
{
    public abstract class EventBase
    {
    }
}
