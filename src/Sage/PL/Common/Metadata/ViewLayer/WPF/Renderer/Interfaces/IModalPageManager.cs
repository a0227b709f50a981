namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Host's manager of modal pages; the renderer only names it in a using alias.
    /// </summary>
    public interface IModalPageManager
    {
    }
}
