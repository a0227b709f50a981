/*
 * Field item holding a nullable int; it adds nothing to LabelWithValueItem<int?>.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Integer field.
    /// </summary>
    public class LabelWithIntValueItem : LabelWithValueItem<int?>
    {
        /// <summary>
        /// Forwards all four arguments unchanged; null is allowed.
        /// </summary>
        public LabelWithIntValueItem(int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
