/*
 * Field item holding a nullable decimal; it adds nothing to LabelWithValueItem<decimal?>.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Decimal field.
    /// </summary>
    public class LabelWithDecimalValueItem : LabelWithValueItem<decimal?>
    {
        /// <summary>
        /// Forwards all four arguments unchanged; null is a valid value.
        /// </summary>
        public LabelWithDecimalValueItem(decimal? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
