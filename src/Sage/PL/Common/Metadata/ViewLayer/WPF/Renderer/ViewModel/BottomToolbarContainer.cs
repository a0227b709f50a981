using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Toolbar below its parent item; under a drop-down it holds the drop buttons.
    /// </summary>
    public class BottomToolbarContainer : CommandContainerBase
    {
        public BottomToolbarContainer(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
        }
    }
}
