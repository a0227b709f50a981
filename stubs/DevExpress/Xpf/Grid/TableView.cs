// Stand-in for DevExpress's TableView: moves the focused row; draws no rows, so no hit test finds a
// row or column.
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Grid
{
    public class TableView : DataViewBase
    {
        public Brush AlternateRowBackground { get; set; }

        // the stand-in has no cell editor, so no cell value changes in it and this is never raised
#pragma warning disable CS0067
        public event EventHandler<CellValueChangedEventArgs> CellValueChanged;
#pragma warning restore CS0067

        public TableViewHitInfo CalcHitInfo(DependencyObject d) => null;

        public GridColumn GetColumnByMouseEventArgs(MouseEventArgs e) => null;

        public int GetRowHandleByMouseEventArgs(MouseEventArgs e) => int.MinValue;

        public void MoveFirstRow() => this.MoveFocusedRow(0);

        public void MoveLastRow() => this.MoveFocusedRow((this.DataControl?.VisibleItems?.Count ?? 0) - 1);

        public void MoveNextRow() => this.MoveFocusedRow(this.FocusedRowHandle < 0 ? 0 : this.FocusedRowHandle + 1);

        public void MovePrevRow() => this.MoveFocusedRow(this.FocusedRowHandle > 0 ? this.FocusedRowHandle - 1 : -1);

        // Row handles equal visible indexes; an index outside the rows leaves the focused row where
        // it is.
        public void MoveFocusedRow(int visibleIndex)
        {
            if (this.DataControl?.IsValidRowHandle(visibleIndex) == true)
            {
                this.FocusedRowHandle = visibleIndex;
            }
        }
    }
}
