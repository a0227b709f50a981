using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Drop-down showing its list in columns; it may add an entry typed by the user.
    /// </summary>
    public class LabelWithValueAndLookUpEdit<T> : LabelWithValueAndDropDownList<T>, ILabelWithValueAndDropDownList
    {
        public LabelWithValueAndLookUpEdit(T value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc, IEnumerable<DropDownListColumn> columns) : base(value, metadata, uiMetadata, parent, itemsSourceFunc)
        {
            this.Columns = columns;
        }

        /// <summary>
        /// Columns of the popup list; null when the UI metadata names none.
        /// </summary>
        public IEnumerable<DropDownListColumn> Columns { get; }

        public Func<object, object> NewItemSourceFunc { get; set; }
    }
}
