namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Host's manager of modal pages; the renderer only names it (RCVM.5's alias).
    /// </summary>
    public interface IModalPageManager
    {
    }
}
