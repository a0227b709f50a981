/*
 * Field item holding a nullable double; it adds nothing to LabelWithValueItem<double?>.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Floating-point field.
    /// </summary>
    public class LabelWithDoubleValueItem : LabelWithValueItem<double?>
    {
        /// <summary>
        /// Forwards all four arguments unchanged; null is a valid value.
        /// </summary>
        public LabelWithDoubleValueItem(double? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
