// Stand-in for DevExpress's GridSelectionChangedEventHandler.
namespace DevExpress.Xpf.Grid
{
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
}
