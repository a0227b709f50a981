using DevExpress.Xpf.Grid;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Controls
{
    /// <summary>
    /// The data context of a grid cell editor: its column, row (a DataRowView), row data and value.
    /// </summary>
    public class EditGridCellData
    {
        public ColumnBase Column { get; set; }

        public object Row { get; set; }

        public RowData RowData { get; set; }

        public object Value { get; set; }
    }
}
