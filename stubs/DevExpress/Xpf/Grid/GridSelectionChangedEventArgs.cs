// Stand-in for DevExpress's GridSelectionChangedEventArgs: how the grid's selection changed and the
// handle of the row concerned.
using System.ComponentModel;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(CollectionChangeAction action, int controllerRow)
        {
            this.Action = action;
            this.ControllerRow = controllerRow;
        }

        public CollectionChangeAction Action { get; }

        public int ControllerRow { get; }
    }
}
