/*
 * Ties a nullable DateTime to LabelWithValueItem and adds no members.
 */
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Date field.
    /// </summary>
    public class LabelWithDateTimeValueItem : LabelWithValueItem<System.DateTime?>
    {
        /// <summary>
        /// A null value is allowed because the type is DateTime?, and it reaches the base
        /// unchanged.
        /// </summary>
        public LabelWithDateTimeValueItem(System.DateTime? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent) : base(value, metadata, uiMetadata, parent)
        {
        }
    }
}
