/*
 * Multi-line string item edited in a popup. It adds no members, so it stores and passes its text
 * exactly as LabelWithTextValueItem does.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Multi-line text edited in a popup.
    /// </summary>
    public class LabelWithMultiLineTextValueInPopupItem : LabelWithTextValueItem
    {
        /// <summary>
        /// Passes all four arguments to the base unchanged.
        /// </summary>
        public LabelWithMultiLineTextValueInPopupItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
