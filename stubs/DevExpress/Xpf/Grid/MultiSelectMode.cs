// Stand-in for DevExpress's MultiSelectMode: how a grid selects rows (src/ uses only None).
namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None }
}
