// Stand-in for DevExpress's GridColumn: a column of a GridControl.
namespace DevExpress.Xpf.Grid
{
    public class GridColumn : ColumnBase
    {
    }
}
