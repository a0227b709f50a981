// Stand-in for DevExpress's ColumnFilterMode: whether a column filters by value or by display text.
namespace DevExpress.Xpf.Grid
{
    public enum ColumnFilterMode { Value, DisplayText }
}
