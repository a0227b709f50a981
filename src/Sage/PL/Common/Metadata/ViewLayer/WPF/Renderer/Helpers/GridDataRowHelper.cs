using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using System.Data;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Row-level rules of a grid.
    /// </summary>
    public static class GridDataRowHelper
    {
        /// <summary>
        /// True when the cell of col in row must not be written.
        /// </summary>
        public static bool IsReadOnly(GridUIItem.Column col, GridDataRow row)
        {
            return col.ReadOnly
                || col.DefaultUIMetadata?.IsReadOnly == true
                || row.RowState == DataRowState.Deleted
                || row.RowState == DataRowState.Detached;
        }
    }
}
