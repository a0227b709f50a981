using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Toolbar above its parent item, holding command buttons and items.
    /// </summary>
    public class TopToolbarContainer : CommandContainerBase
    {
        public TopToolbarContainer(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
        }

        /// <summary>
        /// "Right" puts every button on the right side.
        /// </summary>
        public string ButtonsAlignment => this.UIMetadata?.ButtonsAlignment;

        public bool ShowLabelOnToolbarButtons => this.UIMetadata?.ShowLabelOnToolbarButtons ?? false;

        public bool SmallToolbar => this.UIMetadata?.SmallToolbar ?? false;
    }
}
