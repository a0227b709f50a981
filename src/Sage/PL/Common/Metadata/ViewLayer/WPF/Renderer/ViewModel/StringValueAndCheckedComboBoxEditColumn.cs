using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Grid column cell: checked combo box with a text value.
    /// </summary>
    public class StringValueAndCheckedComboBoxEditColumn : LabelWithValueAndDropDownList<string>
    {
        public StringValueAndCheckedComboBoxEditColumn(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
        }
    }
}
