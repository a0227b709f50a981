/*
 * Field item holding a nullable short; it adds nothing to LabelWithValueItem<short?>.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Short integer field.
    /// </summary>
    public class LabelWithShortValueItem : LabelWithValueItem<short?>
    {
        /// <summary>
        /// Forwards all four arguments unchanged; null is a valid value.
        /// </summary>
        public LabelWithShortValueItem(short? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
