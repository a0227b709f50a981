/*
 * Code-editor form of the string item. It adds no members, and its constructor passes all four
 * arguments to LabelWithTextValueItem unchanged.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Code editor field.
    /// </summary>
    public class LabelWithCodeTextValueItem : LabelWithTextValueItem
    {
        public LabelWithCodeTextValueItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
