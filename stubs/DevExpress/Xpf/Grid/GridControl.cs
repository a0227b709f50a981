// Stand-in for DevExpress's GridControl: holds rows, columns, view, selection and current item, and raises their events; draws nothing.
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
    public class GridControl : Control
    {
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        private DataViewBase view;
        private object itemsSource;
        private object currentItem;

        public GridControl()
        {
            this.selectedItems.CollectionChanged += this.SelectedItems_CollectionChanged;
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
                    value.DataControl = this;
            }
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public ColumnBase CurrentColumn { get; set; }

        // No sort or filter engine: row handle = visible index = index in the items source.
        public object ItemsSource
        {
            get => this.itemsSource;
            set
            {
                this.itemsSource = value;
                this.ItemsSourceChanged?.Invoke(this, new ItemsSourceChangedEventArgs());
            }
        }

        public IList VisibleItems => this.itemsSource as IList ?? (this.itemsSource as IEnumerable)?.Cast<object>().ToList();

        public object CurrentItem
        {
            get => this.currentItem;
            set
            {
                if (object.Equals(this.currentItem, value))
                    return;
                this.currentItem = value;
                if (this.view != null)
                    this.view.focusedRowHandle = this.GetRowHandle(value);
                this.CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs());
            }
        }

        public object CurrentCellValue => this.currentItem == null || this.CurrentColumn == null ? null
            : TypeDescriptor.GetProperties(this.currentItem)[this.CurrentColumn.FieldName]?.GetValue(this.currentItem);

        public MultiSelectMode SelectionMode { get; set; }

        public IList SelectedItems => this.selectedItems;

        public object SelectedItem
        {
            get => this.selectedItems.Count > 0 ? this.selectedItems[0] : null;
            set
            {
                this.selectedItems.Clear();
                if (value != null)
                    this.selectedItems.Add(value);
            }
        }

        public bool IsValidRowHandle(int rowHandle) => 0 <= rowHandle && rowHandle < (this.VisibleItems?.Count ?? 0);

        public object GetRow(int rowHandle) => this.IsValidRowHandle(rowHandle) ? this.VisibleItems[rowHandle] : null;

        public bool IsRowVisible(int rowHandle) => this.IsValidRowHandle(rowHandle);

        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;

        public int GetListIndexByRowHandle(int rowHandle) => this.IsValidRowHandle(rowHandle) ? rowHandle : -1;

        public void UnselectAll() => this.selectedItems.Clear();

        public void SelectItem(int rowHandle)
        {
            object row = this.GetRow(rowHandle);
            if (row != null && !this.selectedItems.Contains(row))
                this.selectedItems.Add(row);
        }

        public void SelectRange(int startRowHandle, int endRowHandle)
        {
            for (int h = Math.Min(startRowHandle, endRowHandle); h <= Math.Max(startRowHandle, endRowHandle); h++)
                this.SelectItem(h);
        }

        public int[] GetSelectedRowHandles() => this.selectedItems.Select(this.GetRowHandle).Where(this.IsValidRowHandle).OrderBy(h => h).ToArray();

        private int GetRowHandle(object item)
        {
            int index = item == null ? -1 : this.VisibleItems?.IndexOf(item) ?? -1;
            return index < 0 ? int.MinValue : index;
        }

        private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
                this.SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Add, this.GetRowHandle(e.NewItems[0])));
            else if (e.Action == NotifyCollectionChangedAction.Remove)
                this.SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Remove, this.GetRowHandle(e.OldItems[0])));
            else
                this.SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(CollectionChangeAction.Refresh, int.MinValue));
        }
    }
}
