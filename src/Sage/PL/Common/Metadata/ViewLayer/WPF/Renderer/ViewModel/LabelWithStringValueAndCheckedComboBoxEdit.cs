using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Checked combo box; the value holds the checked entries as separated text.
    /// </summary>
    public class LabelWithStringValueAndCheckedComboBoxEdit : LabelWithValueAndDropDownList<string>
    {
        public LabelWithStringValueAndCheckedComboBoxEdit(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
        }
    }
}
