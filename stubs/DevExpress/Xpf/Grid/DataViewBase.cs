// Stand-in for DevExpress's DataViewBase: a grid view's navigation, focused row, visible columns,
// editing state and editor events; draws nothing.
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// A grid view that draws nothing and takes its columns, rows and focus from the owning
    /// GridControl.
    /// </summary>
    public class DataViewBase : Control
    {
        internal int focusedRowHandle = int.MinValue;

        public GridControl DataControl { get; internal set; }

        public event EventHandler<EditorEventArgs> ShownEditor;

        public event EventHandler<EditorEventArgs> HiddenEditor;

        /// <summary>
        /// Whether the view is its grid's focused view; a grid's only view is.
        /// </summary>
        public bool IsFocusedView => this.DataControl?.View == this;

        /// <summary>
        /// Ignores ShowInColumnChooser, unlike DevExpress, which leaves out columns where it is
        /// false.
        /// </summary>
        public IEnumerable<ColumnBase> ColumnChooserColumns => this.Columns.Where(c => !c.Visible);

        public IList<ColumnBase> VisibleColumns
        {
            get
            {
                // Columns with a VisibleIndex come in its order, the others after them in
                // collection order.
                List<ColumnBase> list = this.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex).ToList<ColumnBase>();
                foreach (var c in this.Columns)
                {
                    c.ActualVisibleIndex = list.IndexOf(c);
                }
                return list;
            }
        }

        public ShowSearchPanelMode ShowSearchPanelMode { get; set; }

        public Control SearchControl { get; protected set; }

        public GridViewNavigationStyle NavigationStyle { get; set; }

        public bool AllowEditing { get; set; } = true;

        public int FocusedRowHandle
        {
            get => this.focusedRowHandle;
            set
            {
                object row = this.DataControl?.GetRow(value);
                this.focusedRowHandle = row == null ? int.MinValue : value;
                if (this.DataControl != null)
                {
                    this.DataControl.CurrentItem = row;
                }
            }
        }

        public BaseEdit ActiveEditor { get; protected set; }

        public bool IsEditing { get; private set; }

        /// <summary>
        /// Always true with no validation, unlike DevExpress, where a failed validation returns
        /// false.
        /// </summary>
        public bool CommitEditing() => true;

        public void ShowEditor(bool selectAll = false)
        {
            bool wasEditing = this.IsEditing;
            this.IsEditing = this.DataControl?.CurrentColumn != null && this.DataControl.IsValidRowHandle(this.focusedRowHandle);
            if (!wasEditing && this.IsEditing)
            {
                this.ShownEditor?.Invoke(this, new EditorEventArgs(this.ActiveEditor));
            }
        }

        public void HideEditor()
        {
            bool wasEditing = this.IsEditing;
            this.IsEditing = false;
            if (wasEditing)
            {
                this.HiddenEditor?.Invoke(this, new EditorEventArgs(this.ActiveEditor));
            }
        }

        private IEnumerable<GridColumn> Columns => (IEnumerable<GridColumn>)this.DataControl?.Columns ?? Array.Empty<GridColumn>();
    }
}
