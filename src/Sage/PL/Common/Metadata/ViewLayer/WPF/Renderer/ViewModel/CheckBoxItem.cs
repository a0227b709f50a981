using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Check box; null is the undecided state.
    /// </summary>
    public class CheckBoxItem : LabelWithValueItem<bool?>
    {
        public CheckBoxItem(bool? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
