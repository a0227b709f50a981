// Stand-in for DevExpress's EditGridCellData: the data context of a grid cell editor, with its
// column, row (a DataRowView), row data and value.
namespace DevExpress.Xpf.Grid
{
    public class EditGridCellData
    {
        public ColumnBase Column { get; set; }

        public object Row { get; set; }

        public RowData RowData { get; set; }

        public object Value { get; set; }
    }
}
