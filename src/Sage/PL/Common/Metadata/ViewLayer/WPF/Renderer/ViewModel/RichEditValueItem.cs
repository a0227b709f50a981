/*
 * Rich text item. It takes its text value and trim-after-update behaviour from the text-value item
 * and adds nothing of its own.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Formatted (rich) text field.
    /// </summary>
    public class RichEditValueItem : LabelWithTextValueItem
    {
        public RichEditValueItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
