namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Item joining its layout provider (its control) with a layout manager.
    /// </summary>
    public interface ILayoutSubscriber
    {
        bool IsLayoutSubscriberActive { get; }

        void Register(ILayoutProvider layoutProvider);

        void Register(ILayoutManager layoutManager);
    }
}
