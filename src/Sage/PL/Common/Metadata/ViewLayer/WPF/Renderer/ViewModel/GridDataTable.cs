using System;
using System.Data;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// The table behind a grid; every row is a GridDataRow.
    /// </summary>
    public class GridDataTable : DataTable
    {
        protected override Type GetRowType()
        {
            return typeof(GridDataRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new GridDataRow(builder);
        }
    }
}
