/*
 * Buttons of the parent item, as a command container with no behaviour beyond
 * CommandContainerBase.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Buttons of its parent item.
    /// </summary>
    public class ButtonsContainer : CommandContainerBase
    {
        /// <summary>
        /// A null metadata gives a container with no name.
        /// </summary>
        public ButtonsContainer(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
        }
    }
}
