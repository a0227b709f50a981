namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces
{
    /// <summary>
    /// The form's view model as its items see it.
    /// </summary>
    public interface IMetadataViewModel : IFormDataProvider, ICommandExecutor
    {
    }
}
