using System;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Token combo box; the value holds the chosen entries as separated text.
    /// </summary>
    public class LabelWithStringValueAndTokenComboBoxEdit : LabelWithValueAndDropDownList<string>
    {
        public LabelWithStringValueAndTokenComboBoxEdit(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
        }
    }
}
