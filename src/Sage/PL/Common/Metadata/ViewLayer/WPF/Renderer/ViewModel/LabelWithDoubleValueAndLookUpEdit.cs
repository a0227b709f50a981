/*
 * Look-up editor keyed by a nullable double. It adds no members and relies on
 * LabelWithValueAndLookUpEdit<double?> for everything.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Look-up with a floating-point key.
    /// </summary>
    public class LabelWithDoubleValueAndLookUpEdit : LabelWithValueAndLookUpEdit<double?>
    {
        /// <summary>
        /// value may be null; the items-source delegate and the columns are handed to the base as
        /// given.
        /// </summary>
        public LabelWithDoubleValueAndLookUpEdit(double? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc, IEnumerable<DropDownListColumn> columns) : base(value, metadata, uiMetadata, parent, itemsSourceFunc, columns)
        {
        }
    }
}
