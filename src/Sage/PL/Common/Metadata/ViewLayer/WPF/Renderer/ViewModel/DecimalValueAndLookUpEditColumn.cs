/*
 * A grid column cell holding a nullable decimal key in a look-up edit; the class adds nothing to
 * its generic base.
 */
using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Grid column cell: look-up with a decimal key.
    /// </summary>
    public class DecimalValueAndLookUpEditColumn : LabelWithValueAndLookUpEdit<decimal?>
    {
        /// <summary>
        /// Every argument goes unchanged to the base constructor, and this class stores nothing of
        /// its own.
        /// </summary>
        public DecimalValueAndLookUpEditColumn(decimal? value, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, Func<object, bool, object> itemsSourceFunc, IEnumerable<DropDownListColumn> columns) : base(value, metadata, uiMetadata, parent, itemsSourceFunc, columns)
        {
        }
    }
}
