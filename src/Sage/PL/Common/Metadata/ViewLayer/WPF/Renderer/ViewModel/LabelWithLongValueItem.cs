/*
 * Field item holding a nullable long; it adds nothing to LabelWithValueItem<long?>.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Long integer field.
    /// </summary>
    public class LabelWithLongValueItem : LabelWithValueItem<long?>
    {
        /// <summary>
        /// Forwards all four arguments unchanged; null is a valid value.
        /// </summary>
        public LabelWithLongValueItem(long? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
