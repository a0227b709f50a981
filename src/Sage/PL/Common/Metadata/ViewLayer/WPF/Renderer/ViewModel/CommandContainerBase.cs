using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Container whose metadata fields describe the commands of its parent item.
    /// </summary>
    public abstract class CommandContainerBase : ComplexUIItem
    {
        protected CommandContainerBase(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata?.Name, metadata, uiMetadata, parent)
        {
        }
    }
}
