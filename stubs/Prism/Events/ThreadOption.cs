// Stand-in for Prism's ThreadOption: where a subscriber of a PubSubEvent is called (src/ uses only
// the publisher's thread).
namespace Prism.Events
{
    public enum ThreadOption { PublisherThread }
}
