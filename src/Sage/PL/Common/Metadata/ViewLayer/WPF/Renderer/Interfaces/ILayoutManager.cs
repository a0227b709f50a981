namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Keeps saved layouts of a layout provider.
    /// </summary>
    public interface ILayoutManager
    {
        void Register(ILayoutProvider layoutProvider, string relatedXPathUI);
    }
}
