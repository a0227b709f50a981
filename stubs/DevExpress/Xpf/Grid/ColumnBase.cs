// Stand-in for DevExpress's ColumnBase: a grid column's field, editing, header and visibility
// settings; draws nothing.
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;
using System;
using System.Windows;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// ActualVisibleIndex changes here only when a view's VisibleColumns is read, unlike
    /// DevExpress, where the grid keeps it current.
    /// </summary>
    public class ColumnBase : FrameworkContentElement
    {
        public string FieldName { get; set; }

        public Type FieldType { get; set; }

        public bool ReadOnly { get; set; }

        public DefaultBoolean AllowEditing { get; set; } = DefaultBoolean.Default;

        public object Header { get; set; }

        public object HeaderToolTip { get; set; }

        public bool ShowInColumnChooser { get; set; } = true;

        public bool Visible { get; set; } = true;

        public int VisibleIndex { get; set; } = -1;

        public int ActualVisibleIndex { get; internal set; } = -1;

        public double Width { get; set; } = double.NaN;

        public BaseEditSettings EditSettings { get; set; }

        public ColumnFilterMode ColumnFilterMode { get; set; }

        public object AutoFilterValue { get; set; }

        public bool IsFiltered => this.AutoFilterValue != null;

        public DataTemplate CellTemplate { get; set; }
    }
}
