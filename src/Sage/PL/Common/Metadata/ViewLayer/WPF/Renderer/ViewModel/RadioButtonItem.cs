using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Radio button group; the value is the chosen option.
    /// </summary>
    public class RadioButtonItem : LabelWithValueItem<int?>
    {
        public RadioButtonItem(int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
