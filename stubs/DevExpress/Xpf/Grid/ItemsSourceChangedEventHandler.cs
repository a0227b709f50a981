// Stand-in for DevExpress's ItemsSourceChangedEventHandler.
namespace DevExpress.Xpf.Grid
{
    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);
}
