// Stand-in for DevExpress's TableViewHitInfo: the column found under a point of a table view.
namespace DevExpress.Xpf.Grid
{
    public class TableViewHitInfo
    {
        public TableViewHitInfo(ColumnBase column)
        {
            this.Column = column;
        }

        public ColumnBase Column { get; }
    }
}
