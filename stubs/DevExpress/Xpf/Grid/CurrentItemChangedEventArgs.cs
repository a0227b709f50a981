// Stand-in for DevExpress's CurrentItemChangedEventArgs: tells that the grid's current item changed
// (read it from the grid).
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
    }
}
