// Stand-in for DevExpress's ItemsSourceChangedEventArgs: tells that the grid's items source changed
// (read it from the grid).
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class ItemsSourceChangedEventArgs : RoutedEventArgs
    {
    }
}
