namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// Item that reads its own data (e.g. a drop-down list) once the form is loaded.
    /// </summary>
    public interface ILoadDataInUIItem
    {
        void LoadData();

        void ClearUserData();
    }
}
