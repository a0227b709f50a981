// Stand-in for DevExpress's CellValueChangedEventArgs: a changed cell's row, column, and old and
// new value.
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public CellValueChangedEventArgs(object row, GridColumn column, object value, object oldValue)
        {
            this.Row = row;
            this.Column = column;
            this.Value = value;
            this.OldValue = oldValue;
        }

        public object Row { get; }

        public GridColumn Column { get; }

        public object Value { get; }

        public object OldValue { get; }
    }
}
