/*
 * Look-up editor whose value is one string rather than a typed key. It adds no members and takes
 * all behaviour from LabelWithValueAndLookUpEdit<string>.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Look-up choosing several entries; the value joins their keys.
    /// </summary>
    public class LabelWithConcatenateListValueAndLookUpEdit : LabelWithValueAndLookUpEdit<string>
    {
        /// <summary>
        /// The items-source delegate and the column list go to the base unchanged; value may be
        /// null.
        /// </summary>
        public LabelWithConcatenateListValueAndLookUpEdit(string value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc, IEnumerable<DropDownListColumn> columns) : base(value, metadata, uiMetadata, parent, itemsSourceFunc, columns)
        {
        }
    }
}
