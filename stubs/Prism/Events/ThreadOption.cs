// Stand-in for Prism's ThreadOption: where a subscriber of a PubSubEvent is called.
namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }
}
