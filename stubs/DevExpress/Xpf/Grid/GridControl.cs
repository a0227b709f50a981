// Stand-in for DevExpress's GridControl: holds rows, columns, view, selection and current item, and
// raises their events; draws nothing. Like the real control, it starts with a TableView.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Keeps the grid's state in dependency properties and a selection list, and turns changes to
    /// them into events. A new CurrentItem also moves the view's focused row. Each change that a
    /// bound SelectedItems list reports raises SelectionChanged, and a change other than an add or
    /// a remove raises it as a refresh. An item is matched to its handle by its index in
    /// VisibleItems, and an item that is not found gets int.MinValue.
    /// </summary>
    public class GridControl : Control
    {
        // ItemsSource, CurrentItem and SelectedItems are dependency properties, as in DevExpress,
        // so a view can bind them.
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).ItemsSourceChanged?.Invoke(d, new ItemsSourceChangedEventArgs())));

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnCurrentItemChanged()));

        // A bound list is the selection itself: the grid adds to and removes from it, and its
        // changes raise SelectionChanged.
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(GridControl),
            new PropertyMetadata(null, (d, e) => ((GridControl)d).OnSelectedItemsChanged(e)));

        private DataViewBase view;

        public GridControl()
        {
            this.SelectedItems = new ObservableCollection<object>();
            this.View = new TableView();
        }

        public event CurrentItemChangedEventHandler CurrentItemChanged;

        public event GridSelectionChangedEventHandler SelectionChanged;

        public event ItemsSourceChangedEventHandler ItemsSourceChanged;

#pragma warning disable CS0067 // the stand-in has no filter or sort engine, so these are never raised
        public event RoutedEventHandler FilterChanged;

        public event RoutedEventHandler EndSorting;
#pragma warning restore CS0067

        public DataViewBase View
        {
            get => this.view;
            set
            {
                this.view = value;
                if (value != null)
                {
                    value.DataControl = this;
                }
            }
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public ColumnBase CurrentColumn { get; set; }

        // No sort or filter engine: row handle = visible index = index in the items source.
        public object ItemsSource
        {
            get => this.GetValue(ItemsSourceProperty);
            set => this.SetValue(ItemsSourceProperty, value);
        }

        public IList VisibleItems => this.ItemsSource as IList ?? (this.ItemsSource as IEnumerable)?.Cast<object>().ToList();

        public object CurrentItem
        {
            get => this.GetValue(CurrentItemProperty);
            set => this.SetValue(CurrentItemProperty, value);
        }

        public object CurrentCellValue => this.CurrentItem == null || this.CurrentColumn == null ? null
            : TypeDescriptor.GetProperties(this.CurrentItem)[this.CurrentColumn.FieldName]?.GetValue(this.CurrentItem);

        /// <summary>
        /// Nothing in this stub reads SelectionMode, so SelectItem and SelectRange add rows
        /// whatever it holds; in DevExpress, None turns off the selection of several rows.
        /// </summary>
        public MultiSelectMode SelectionMode { get; set; }

        public IList SelectedItems
        {
            get => (IList)this.GetValue(SelectedItemsProperty);
            set => this.SetValue(SelectedItemsProperty, value);
        }

        public object SelectedItem
        {
            get => this.SelectedItems?.Count > 0 ? this.SelectedItems[0] : null;
            set
            {
                this.SelectedItems.Clear();
                if (value != null)
                {
                    this.SelectedItems.Add(value);
                }
            }
        }

        public bool IsValidRowHandle(int rowHandle) => 0 <= rowHandle && rowHandle < (this.VisibleItems?.Count ?? 0);

        public object GetRow(int rowHandle) => this.IsValidRowHandle(rowHandle) ? this.VisibleItems[rowHandle] : null;

        /// <summary>
        /// With no grouping here, every valid handle counts as visible; in DevExpress a row inside
        /// a collapsed group is not.
        /// </summary>
        public bool IsRowVisible(int rowHandle) => this.IsValidRowHandle(rowHandle);

        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;

        public int GetListIndexByRowHandle(int rowHandle) => this.IsValidRowHandle(rowHandle) ? rowHandle : -1;

        public void UnselectAll() => this.SelectedItems.Clear();

        public void SelectItem(int rowHandle)
        {
            object row = this.GetRow(rowHandle);
            if (row != null && !this.SelectedItems.Contains(row))
            {
                this.SelectedItems.Add(row);
            }
        }

        public void SelectRange(int startRowHandle, int endRowHandle)
        {
            for (int h = Math.Min(startRowHandle, endRowHandle); h <= Math.Max(startRowHandle, endRowHandle); h++)
            {
                this.SelectItem(h);
            }
        }

        public int[] GetSelectedRowHandles() => this.SelectedItems.Cast<object>().Select(this.GetRowHandle).Where(this.IsValidRowHandle).OrderBy(h => h).ToArray();

        private int GetRowHandle(object item)
        {
            int index = item == null ? -1 : this.VisibleItems?.IndexOf(item) ?? -1;
            return index < 0 ? int.MinValue : index;
        }

        private void OnCurrentItemChanged()
        {
            if (this.view != null)
            {
                this.view.focusedRowHandle = this.GetRowHandle(this.CurrentItem);
            }
            this.CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs());
        }

        private void OnSelectedItemsChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldList)
            {
                oldList.CollectionChanged -= this.SelectedItems_CollectionChanged;
            }
            if (e.NewValue is INotifyCollectionChanged newList)
            {
                newList.CollectionChanged += this.SelectedItems_CollectionChanged;
            }
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                this.SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Add, this.GetRowHandle(e.NewItems[0])));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Remove, this.GetRowHandle(e.OldItems[0])));
            }
            else
            {
                this.SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Refresh, int.MinValue));
            }
        }
    }
}
