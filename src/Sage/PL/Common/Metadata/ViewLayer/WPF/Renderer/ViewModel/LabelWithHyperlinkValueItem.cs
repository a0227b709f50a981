/*
 * String item shown as a hyperlink. It adds no members, so its data handling is that of
 * LabelWithTextValueItem.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Text shown as a hyperlink.
    /// </summary>
    public class LabelWithHyperlinkValueItem : LabelWithTextValueItem
    {
        /// <summary>
        /// Passes all four arguments to the base unchanged.
        /// </summary>
        public LabelWithHyperlinkValueItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
