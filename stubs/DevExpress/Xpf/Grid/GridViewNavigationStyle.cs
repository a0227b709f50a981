// Stand-in for DevExpress's GridViewNavigationStyle: whether a grid view moves by row or by cell.
namespace DevExpress.Xpf.Grid
{
    public enum GridViewNavigationStyle { Row, Cell }
}
