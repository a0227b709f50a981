using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Multi-line text field with a popup editor.
    /// </summary>
    public class LabelWithMultiLineTextValueWithPopupItem : LabelWithTextValueItem
    {
        public LabelWithMultiLineTextValueWithPopupItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
