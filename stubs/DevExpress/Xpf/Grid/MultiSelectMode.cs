// Stand-in for DevExpress's MultiSelectMode: how many rows or cells a grid selects.
namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row, MultipleRow, Cell }
}
