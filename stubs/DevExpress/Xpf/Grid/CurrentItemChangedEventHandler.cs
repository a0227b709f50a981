// Stand-in for DevExpress's CurrentItemChangedEventHandler.
namespace DevExpress.Xpf.Grid
{
    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);
}
