using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Grid column cell: combo box with a decimal value.
    /// </summary>
    public class DecimalValueAndComboBoxEditColumn : LabelWithValueAndDropDownList<decimal?>
    {
        public DecimalValueAndComboBoxEditColumn(decimal? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
        }
    }
}
