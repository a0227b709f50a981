/*
 * Keeps a form's keyboard shortcuts as a CommandContainerBase and adds no members of its own.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Keyboard shortcuts of the form.
    /// </summary>
    public class KeyboardShortcutsContainer : CommandContainerBase
    {
        /// <summary>
        /// Passes metadata, uiMetadata and parent to the base unchanged.
        /// </summary>
        public KeyboardShortcutsContainer(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(metadata, uiMetadata, parent)
        {
        }
    }
}
