using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Look-up whose list is shown as a tree ordered by the tree field.
    /// </summary>
    public class LabelWithTreeListValueAndLookUpEdit : LabelWithValueAndLookUpEdit<int?>
    {
        public LabelWithTreeListValueAndLookUpEdit(int? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc, IEnumerable<DropDownListColumn> columns, string treeFieldName) : base(value, metadata, uiMetadata, parent, itemsSourceFunc, columns)
        {
            this.TreeFieldName = treeFieldName;
        }

        public string TreeFieldName { get; }
    }
}
