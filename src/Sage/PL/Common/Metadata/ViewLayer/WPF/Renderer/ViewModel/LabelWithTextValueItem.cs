using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Text field; the entered text is trimmed before it is stored.
    /// </summary>
    public class LabelWithTextValueItem : LabelWithValueItem<string>
    {
        public LabelWithTextValueItem(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }

        public override bool TrimValueAfterUpdate => true;
    }
}
