namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Server-mode drop-down taking a chosen id.
    /// </summary>
    public interface IServerModeLabelWithValueAndDropDownList
    {
        void SetCurrentId(int id);
    }
}
