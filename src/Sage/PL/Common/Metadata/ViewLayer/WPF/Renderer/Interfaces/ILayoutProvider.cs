namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Control whose layout can be saved as text and restored.
    /// </summary>
    public interface ILayoutProvider
    {
        string GetCurrentLayout();

        void RestoreLayout(string layout);
    }
}
