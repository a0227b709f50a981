/*
 * Multi-line form of the string item; it adds no members beyond LabelWithTextValueItem.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Multi-line text field.
    /// </summary>
    public class LabelWithMultiLineTextValueItem : LabelWithTextValueItem
    {
        /// <summary>
        /// Forwards value, metadata, uiMetadata and parent unchanged.
        /// </summary>
        public LabelWithMultiLineTextValueItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
