using DevExpress.Xpf.Editors;
using Prism.Events;
using Sage.PL.App.Interfaces.Commands;
using Sage.PL.Common.Metadata.API.AttributeModification;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// A grid: columns from the row template, row i from XML element ItemName[i + 1]; a cell edit
    /// is announced as "Items[i].Field".
    /// </summary>
    public class GridUIItem : ComplexUIItem, ILayoutSubscriber, IAttributeModificationSubscriber, IFormCache
    {
        private static readonly Regex CellPropertyName = new Regex(@"^Items\[(\d+)\]\.(.+)$");
        private readonly GridDataTable table = new GridDataTable();
        private readonly Dictionary<string, object> cache = new Dictionary<string, object>();
        private readonly IMetadataViewModel viewModel;
        private ILayoutManager layoutManager;
        private ILayoutProvider layoutProvider;
        private object currentItem;
        private readonly SubscriptionToken stickyFocusToken;
        private bool longOperation;
        private bool stickyFocusMode;

        public GridUIItem(string name, DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, string itemName, IMetadataViewModel viewModel, string selectedValue = null) : base(name, metadata, uiMetadata, parent)
        {
            this.ItemName = itemName;
            this.viewModel = viewModel;
            this.Items = new DataView(this.table);
            if (viewModel is IBusyIndicatorProvider busyIndicator)
            {
                busyIndicator.BusyIndicatorVisibilityChanged += this.OnBusyIndicatorVisibilityChanged;
            }

            this.stickyFocusToken = this.SignalManager?.Subscribe<StickyFocusChanged>(this.OnStickyFocusChanged);
        }

        public event EventHandler<GridCollectionChangedEventArgs> CollectionChanged;

        public event EventHandler<TryEditGridCellEventArgs> TryEditGridCell;

        public event EventHandler EndEditGridCell;

        public event EventHandler DisposeData;

        /// <summary>
        /// Element name of the rows in the grid's XML.
        /// </summary>
        public string ItemName { get; }

        /// <summary>
        /// The rows, in XML order (the grid control's items source).
        /// </summary>
        public DataView Items { get; }

        /// <summary>
        /// Columns in the order of the table's columns and of the grid control's columns.
        /// </summary>
        public IList<Column> Columns { get; } = new List<Column>();

        /// <summary>
        /// Original UI path of each column, by the column's UI name.
        /// </summary>
        public Dictionary<string, string> ColumnsXPathUI { get; } = new Dictionary<string, string>();

        public IList<UIItem> RowTemplateItems { get; } = new List<UIItem>();

        public UIMetadata DefaultRowUIMetadata { get; set; }

        /// <summary>
        /// The current row (a DataRowView).
        /// </summary>
        public object CurrentItem
        {
            get => this.currentItem;
            set
            {
                if (!object.Equals(this.currentItem, value))
                {
                    this.currentItem = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<DataRowView> SelectedItems { get; } = new ObservableCollection<DataRowView>();

        /// <summary>
        /// While set (changed data being applied), a new row does not take the editor.
        /// </summary>
        public bool CurrentItemLock { get; set; }

        /// <summary>
        /// The form's sticky focus mode, followed through its StickyFocusChanged signal.
        /// </summary>
        public bool StickyFocusMode => this.stickyFocusMode;

        /// <summary>
        /// True while the form's busy indicator shows.
        /// </summary>
        public bool LongOperation => this.longOperation;

        public bool AutoNewRow => this.UIMetadata?.AutoNewRow ?? false;

        public string EmptyRowColumnName => this.UIMetadata?.EmptyRowColumnName;

        public bool HandleDoubleClick => this.UIMetadata?.HandleDoubleClick ?? false;

        public bool UseDefaultAlternateRowStyle => this.UIMetadata?.UseDefaultAlternateRowStyle ?? false;

        public bool LargeCollectionMode => this.UIMetadata?.LargeCollectionMode ?? false;

        public bool IsLayoutSubscriberActive => true;

        #region Paths
        /// <summary>
        /// Data path of the row at 1-based position pos.
        /// </summary>
        public string GetPositionXPath(int pos)
        {
            return XPathExtensions.JoinWithRoot(this.XPath, XPathExtensions.MakeElementIndex(this.ItemName, pos));
        }

        /// <summary>
        /// UI path of the row template copy at 1-based position pos, or of a column in it.
        /// </summary>
        public string GetPositionUIXPath(int pos, string columnName = null)
        {
            var row = XPathExtensions.JoinWithRoot(this.XPathUI, XPathExtensions.MakeElementIndex(UIMetadataNodes.Row.ToString(), pos));
            if (columnName == null)
            {
                return row;
            }

            return XPathExtensions.Join(row, this.ColumnsXPathUI.TryGetValue(columnName, out var columnXPathUI) ? columnXPathUI.GetLastElement() : columnName);
        }

        public string GetPositionUINameXPath(int pos)
        {
            return XPathExtensions.JoinWithRoot(this.Metadata?.XPathNameUI, XPathExtensions.MakeElementIndex(this.ItemName, pos));
        }

        /// <summary>
        /// True for a path strictly inside the grid's data path.
        /// </summary>
        public bool IsGridXPath(string xPath)
        {
            var gridXPath = this.XPath;
            return !string.IsNullOrEmpty(xPath) && !string.IsNullOrEmpty(gridXPath)
                && xPath.Length > gridXPath.Length + 1 && xPath[gridXPath.Length] == '/'
                && xPath.StartsWith(gridXPath, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads a path inside the grid as a 0-based row index and, for a cell, its field.
        /// </summary>
        private bool TryParseGridXPath(string xPath, out int index, out string field)
        {
            index = -1;
            field = null;
            if (!this.IsGridXPath(xPath))
            {
                return false;
            }

            var parts = xPath.Substring(this.XPath.Length + 1).Split('/');
            if (parts.Length > 2 || !parts[0].NameEquals(this.ItemName))
            {
                return false;
            }

            var pos = parts[0].GetElementIndex(this.ItemName);
            index = (pos < 0 ? 1 : pos) - 1;
            field = parts.Length == 2 ? parts[1].RemoveElementIndexes() : null;
            return true;
        }
        #endregion

        #region Columns and rows
        /// <summary>
        /// One column per item of the row template; the table gets the same columns in the same
        /// order.
        /// </summary>
        public void CreateColumns(ComplexUIItem rowTemplate)
        {
            this.Columns.Clear();
            this.RowTemplateItems.Clear();
            this.table.Clear();
            this.table.Columns.Clear();
            foreach (var item in rowTemplate.AllItems)
            {
                this.RowTemplateItems.Add(item);
                var fieldName = GridHelpers.GetColumnNameFromUIItem(this, item);
                if (string.IsNullOrEmpty(fieldName) || this.table.Columns.Contains(fieldName))
                {
                    continue;
                }

                var column = new Column(fieldName, item);
                this.Columns.Add(column);
                this.table.Columns.Add(fieldName, column.Type ?? typeof(object));
            }
        }

        public void LoadGridItems(XElement element, ComplexUIItem rowTemplate)
        {
            this.FillRows(this.RowElements(element));
            this.RaiseCollectionChanged(GridChangeType.Reset);
        }

        /// <summary>
        /// FieldName of the first visible (and, when editable, not read-only) column; null if none.
        /// </summary>
        public string FirstVisibleColumn(bool editable)
        {
            return this.Columns.FirstOrDefault(x => x.Visible && (!editable || !x.ReadOnly))?.FieldName;
        }

        /// <summary>
        /// 0-based index of the row; the hint is tried first; -1 for null or unknown rows.
        /// </summary>
        public int GetRowIndex(DataRow row, int hint = -1)
        {
            if (row == null)
            {
                return -1;
            }

            if (0 <= hint && hint < this.table.Rows.Count && this.table.Rows[hint] == row)
            {
                return hint;
            }

            return this.table.Rows.IndexOf(row);
        }

        /// <summary>
        /// Takes an edited cell value into the row and, when it changed, announces it to the view
        /// model.
        /// </summary>
        public void CellChanged(DataRow row, string fieldName, object value, bool changed)
        {
            int index = this.GetRowIndex(row);
            if (index < 0 || !this.table.Columns.Contains(fieldName))
            {
                return;
            }

            var cellValue = value ?? DBNull.Value;
            if (!object.Equals(row[fieldName], cellValue))
            {
                row[fieldName] = cellValue;
            }

            if (changed)
            {
                this.OnPropertyChanged($"Items[{index}].{fieldName}");
            }
        }

        /// <summary>
        /// Writes a cell (the one-click check box toggle) and announces the change.
        /// </summary>
        public void SetCellValue(GridDataRow row, Column column, object value, int rowHandle)
        {
            var oldValue = row[column.FieldName];
            var cellValue = value ?? DBNull.Value;
            row[column.FieldName] = cellValue;
            int index = this.GetRowIndex(row, rowHandle);
            if (index >= 0 && !object.Equals(oldValue, cellValue))
            {
                this.OnPropertyChanged($"Items[{index}].{column.FieldName}");
            }
        }

        /// <summary>
        /// Decodes "Items[i].Field" into the cell value (empty cell: empty text), the cell's data
        /// path and the column's UI path.
        /// </summary>
        public bool GetGridChangedParameters(string propertyName, out object newValue, out string xPath, out string gridPath)
        {
            newValue = null;
            xPath = null;
            gridPath = null;
            var match = CellPropertyName.Match(propertyName ?? string.Empty);
            if (!match.Success)
            {
                return false;
            }

            int index = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            string field = match.Groups[2].Value;
            if (index >= this.table.Rows.Count || !this.table.Columns.Contains(field))
            {
                return false;
            }

            var value = this.table.Rows[index][field];
            newValue = value is DBNull ? string.Empty : value;
            xPath = XPathExtensions.Join(this.GetPositionXPath(index + 1), field);
            // Without per-row copies of the UI metadata (large collections) only the first copy
            // exists.
            gridPath = this.GetPositionUIXPath(this.LargeCollectionMode ? 1 : index + 1, field);
            return true;
        }

        public override Type GetChildItemValueType(string xPath)
        {
            if (this.TryParseGridXPath(xPath, out _, out var field))
            {
                return field == null ? typeof(XElement) : this.Columns.FirstOrDefault(x => x.FieldName == field)?.Type;
            }

            return base.GetChildItemValueType(xPath);
        }

        /// <summary>
        /// Re-reads the UI metadata of the row template and of the columns.
        /// </summary>
        public void UpdateMetadatas(Func<string, UIMetadata> getUIMetadata)
        {
            var rowUIMetadata = getUIMetadata(this.GetPositionUIXPath(1));
            if (rowUIMetadata?.NodeName == UIMetadataNodes.Row.ToString())
            {
                this.DefaultRowUIMetadata = rowUIMetadata;
            }

            foreach (var item in this.RowTemplateItems)
            {
                var uiMetadata = getUIMetadata(item.XPathUI);
                if (uiMetadata == null)
                {
                    continue;
                }

                item.UIMetadata = uiMetadata;
                var fieldName = GridHelpers.GetColumnNameFromUIItem(this, item);
                this.Columns.FirstOrDefault(x => x.FieldName == fieldName)?.ApplyUIMetadata(uiMetadata);
            }

            // Cached values (the row decorations) are built from the metadata just replaced.
            lock (this.cache)
            {
                this.cache.Clear();
            }
        }
        #endregion

        #region Updates from data
        /// <summary>
        /// Re-reads the rows (only rowsToUpdate, 0-based, if the count is unchanged); keyFieldName
        /// finds current and selected rows again.
        /// </summary>
        public void UpdateItemsFromXml(XElement xml, List<int> rowsToUpdate = null, string keyFieldName = null)
        {
            var elements = this.RowElements(xml);
            if (rowsToUpdate != null && elements.Count == this.table.Rows.Count)
            {
                foreach (var index in rowsToUpdate.Where(x => 0 <= x && x < elements.Count))
                {
                    this.FillRow(this.table.Rows[index], elements[index]);
                }

                this.table.AcceptChanges();
                this.RaiseCollectionChanged(GridChangeType.Change);
                return;
            }

            bool byKey = !string.IsNullOrEmpty(keyFieldName) && this.table.Columns.Contains(keyFieldName);
            object currentKey = byKey ? (this.CurrentItem as DataRowView)?.Row[keyFieldName] : null;
            var selectedKeys = byKey ? this.SelectedItems.Select(x => x.Row[keyFieldName]).ToList() : null;

            this.FillRows(elements);

            if (byKey)
            {
                var rows = this.table.Rows.Cast<DataRow>().ToList();
                this.CurrentItem = currentKey == null ? null : this.RowView(rows.FirstOrDefault(x => object.Equals(x[keyFieldName], currentKey)));
                var selected = rows.Where(x => selectedKeys.Contains(x[keyFieldName])).Select(this.RowView).ToList();
                if (!selected.SequenceEqual(this.SelectedItems))
                {
                    this.SelectedItems.Clear();
                    selected.ForEach(this.SelectedItems.Add);
                }
            }

            this.RaiseCollectionChanged(GridChangeType.Reset);
        }

        /// <summary>
        /// Applies a value under the grid's path: a row (its XML element) or a cell.
        /// </summary>
        public void UpdateItemByPath(string xPath, object value)
        {
            if (!this.TryParseGridXPath(xPath, out var index, out var field) || index > this.table.Rows.Count)
            {
                return;
            }

            if (field == null)
            {
                var element = value as XElement ?? (value is string text && text.Length > 0 ? XElement.Parse(text) : null);
                if (element == null)
                {
                    return;
                }

                bool append = index == this.table.Rows.Count;
                var row = append ? this.table.NewRow() : this.table.Rows[index];
                this.FillRow(row, element);
                if (append)
                {
                    this.table.Rows.Add(row);
                }

                this.table.AcceptChanges();
                this.RaiseCollectionChanged(append ? GridChangeType.Append : GridChangeType.Change);
            }
            else if (index < this.table.Rows.Count && this.table.Columns.Contains(field))
            {
                var column = this.Columns.First(x => x.FieldName == field);
                var cellValue = ToCellValue(value is XElement element ? element.Value : value, column.Type);
                var row = this.table.Rows[index];
                if (!object.Equals(row[field], cellValue))
                {
                    row[field] = cellValue;
                    row.AcceptChanges();
                    this.RaiseCollectionChanged(GridChangeType.Change);
                }
            }
        }

        /// <summary>
        /// After a row was added: re-reads the rows and makes the new row current.
        /// </summary>
        public void CreateRows(List<int> selectedItems, XElement xGrid)
        {
            var elements = this.RowElements(xGrid);
            int oldCount = this.table.Rows.Count;
            if (elements.Count <= oldCount)
            {
                this.UpdateItemsFromXml(xGrid);
                return;
            }

            // The new row sits where the old rows first stop matching the XML, else at the end.
            int newIndex = Enumerable.Range(0, oldCount).FirstOrDefault(i => !this.RowMatches(this.table.Rows[i], elements[i]), oldCount);

            this.FillRows(elements);
            this.SetCurrentItem(newIndex, true);
            this.RaiseCollectionChanged(GridChangeType.AddNew, this.Items[newIndex]);
        }

        /// <summary>
        /// Removes the rows at the 0-based indexes; the nearest remaining row becomes current.
        /// </summary>
        public void DeleteRows(List<int> indexes)
        {
            if (indexes == null)
            {
                return;
            }

            int current = this.GetFocusedRowIndex();
            var removed = indexes.Where(x => 0 <= x && x < this.table.Rows.Count).Distinct().OrderByDescending(x => x).ToList();
            foreach (var index in removed)
            {
                this.table.Rows.RemoveAt(index);
            }

            this.DropDetachedRows();
            if (current >= 0 && this.CurrentItem == null && this.table.Rows.Count > 0)
            {
                this.SetCurrentItem(Math.Min(current - removed.Count(x => x < current), this.table.Rows.Count - 1), this.SelectedItems.Count == 0);
            }

            this.RaiseCollectionChanged(GridChangeType.Reset);
        }

        /// <summary>
        /// A grid path re-announces the whole grid; a cell path announces that cell to the view or
        /// as a change.
        /// </summary>
        public override void RefreshValue(string xPath, bool updateOnlyView)
        {
            if (!updateOnlyView && this.TryParseGridXPath(xPath, out var index, out var field) && field != null
                && index < this.table.Rows.Count && this.table.Columns.Contains(field))
            {
                this.OnPropertyChanged($"Items[{index}].{field}");
            }
            else
            {
                this.RaiseCollectionChanged(this.IsGridXPath(xPath) ? GridChangeType.Change : GridChangeType.Reset);
            }
        }

        private List<XElement> RowElements(XElement xml)
        {
            return xml?.Elements(this.ItemName).ToList() ?? new List<XElement>();
        }

        /// <summary>
        /// Re-reads every row in place, appends new rows and removes rows the XML no longer has.
        /// </summary>
        private void FillRows(List<XElement> elements)
        {
            int common = Math.Min(elements.Count, this.table.Rows.Count);
            for (int i = 0; i < common; i++)
            {
                this.FillRow(this.table.Rows[i], elements[i]);
            }

            for (int i = common; i < elements.Count; i++)
            {
                var row = this.table.NewRow();
                this.FillRow(row, elements[i]);
                this.table.Rows.Add(row);
            }

            while (this.table.Rows.Count > elements.Count)
            {
                this.table.Rows.RemoveAt(this.table.Rows.Count - 1);
            }

            this.table.AcceptChanges();
            this.DropDetachedRows();
        }

        private void FillRow(DataRow row, XElement element)
        {
            foreach (var column in this.Columns)
            {
                var value = ToCellValue(element.Element(column.FieldName)?.Value, column.Type);
                if (!object.Equals(row[column.FieldName], value))
                {
                    row[column.FieldName] = value;
                }
            }
        }

        private bool RowMatches(DataRow row, XElement element)
        {
            return this.Columns.All(x => object.Equals(row[x.FieldName], ToCellValue(element.Element(x.FieldName)?.Value, x.Type)));
        }

        /// <summary>
        /// Removes rows no longer in the table from the selection and the current row.
        /// </summary>
        private void DropDetachedRows()
        {
            foreach (var item in this.SelectedItems.Where(x => x.Row.RowState == DataRowState.Detached).ToList())
            {
                this.SelectedItems.Remove(item);
            }

            if (this.CurrentItem is DataRowView current && current.Row.RowState == DataRowState.Detached)
            {
                this.CurrentItem = null;
            }
        }

        private DataRowView RowView(DataRow row)
        {
            int index = this.GetRowIndex(row);
            return index < 0 ? null : this.Items[index];
        }

        /// <summary>
        /// A value from the XML (text) or from the data, in the column's type; empty becomes
        /// DBNull.
        /// </summary>
        private static object ToCellValue(object value, Type type)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }

            if (type == null || type.IsInstanceOfType(value))
            {
                return value;
            }

            if (value is string text)
            {
                if (text.Length == 0)
                {
                    return DBNull.Value;
                }

                if (type == typeof(bool))
                {
                    return text == "1" || (text != "0" && bool.Parse(text));
                }

                if (type == typeof(DateTime))
                {
                    return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                }

                if (type == typeof(Guid))
                {
                    return Guid.Parse(text);
                }

                if (type.IsEnum)
                {
                    return Enum.Parse(type, text, true);
                }
            }

            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        #endregion

        #region Current row and selection
        /// <summary>
        /// Makes the row at the 0-based index current and, with updateSelection, the only selected
        /// row.
        /// </summary>
        public void SetCurrentItem(int index, bool updateSelection)
        {
            if (index < 0 || index >= this.Items.Count)
            {
                return;
            }

            var row = this.Items[index];
            this.CurrentItem = row;
            if (updateSelection && !(this.SelectedItems.Count == 1 && this.SelectedItems[0] == row))
            {
                this.SelectedItems.Clear();
                this.SelectedItems.Add(row);
                this.SelectionChanged();
            }
        }

        /// <summary>
        /// 0-based indexes of the selected rows, ascending.
        /// </summary>
        public List<int> GetSelectedRowsIndexes()
        {
            return this.SelectedItems.Select(x => this.GetRowIndex(x.Row)).Where(x => x >= 0).OrderBy(x => x).ToList();
        }

        /// <summary>
        /// 0-based index of the current row; -1 if none.
        /// </summary>
        public int GetFocusedRowIndex()
        {
            return this.GetRowIndex((this.CurrentItem as DataRowView)?.Row);
        }

        public void SelectionChanged()
        {
            this.FireButtonsAvailability();
            this.OnPropertyChanged(nameof(this.SelectedItems));
        }

        /// <summary>
        /// Lets the grid's and its columns' buttons query whether they can run again.
        /// </summary>
        public void FireButtonsAvailability()
        {
            foreach (var button in this.ButtonItems.Concat(this.Columns.SelectMany(x => x.ButtonItems)))
            {
                (button.Command as ICommandPlugin)?.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region Operations and events
        /// <summary>
        /// Runs an operation of the form on this grid (e.g. "AddItemToList" for a new row).
        /// </summary>
        public bool ExecuteOperation(string operationName, object tags = null)
        {
            return this.viewModel?.ExecuteOperation(this, operationName, tags) ?? false;
        }

        public void FireTryEditGridCell(string column = null, bool cancelEditor = false)
        {
            this.TryEditGridCell?.Invoke(this, new TryEditGridCellEventArgs(column, cancelEditor));
        }

        public void FireEndEditGridCell()
        {
            this.EndEditGridCell?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCollectionChanged(GridChangeType change, object context = null)
        {
            this.CollectionChanged?.Invoke(this, new GridCollectionChangedEventArgs(change, context));
        }

        private void OnBusyIndicatorVisibilityChanged(bool visible)
        {
            this.longOperation = visible;
        }

        private void OnStickyFocusChanged(StickyFocusChanged signal)
        {
            this.stickyFocusMode = signal.IsSticky;
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (this.viewModel is IBusyIndicatorProvider busyIndicator)
            {
                busyIndicator.BusyIndicatorVisibilityChanged -= this.OnBusyIndicatorVisibilityChanged;
            }

            if (this.stickyFocusToken != null)
            {
                this.SignalManager?.Unsubscribe(this.stickyFocusToken);
            }

            this.DisposeData?.Invoke(this, EventArgs.Empty);
            base.Dispose();
        }
        #endregion

        #region Layout and attribute modification
        public void Register(ILayoutManager manager)
        {
            if (this.layoutManager != manager)
            {
                this.layoutManager = manager;
                this.ConnectLayout();
            }
        }

        public void Register(ILayoutProvider provider)
        {
            if (this.layoutProvider != provider)
            {
                this.layoutProvider = provider;
                this.ConnectLayout();
            }
        }

        private void ConnectLayout()
        {
            if (this.layoutManager != null && this.layoutProvider != null)
            {
                this.layoutManager.Register(this.layoutProvider, this.XPathUI);
            }
        }

        /// <summary>
        /// A row item as Source means a column: the grid control decides, else the model column.
        /// </summary>
        public override bool CanModifyAttribute(Dictionary<string, object> parameters)
        {
            var source = this.ColumnSource(parameters);
            if (source == null)
            {
                return base.CanModifyAttribute(parameters);
            }

            if (this.layoutProvider is IAttributeModificationSubscriber control)
            {
                return control.CanModifyAttribute(parameters);
            }

            return this.FindColumn(source) != null;
        }

        public override bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
        {
            var source = this.ColumnSource(parameters);
            if (source == null)
            {
                return base.ModifyAttribute(attribute, value, parameters);
            }

            if (this.layoutProvider is IAttributeModificationSubscriber control)
            {
                return control.ModifyAttribute(attribute, value, parameters);
            }

            return this.FindColumn(source)?.ModifyAttribute(attribute, value) ?? false;
        }

        private UIItem ColumnSource(Dictionary<string, object> parameters)
        {
            return parameters != null && parameters.TryGetValue("Source", out var source) && source is UIItem item && item != this ? item : null;
        }

        private Column FindColumn(UIItem item)
        {
            var fieldName = GridHelpers.GetColumnNameFromUIItem(this, item);
            return this.Columns.FirstOrDefault(x => x.FieldName == fieldName);
        }
        #endregion

        #region IFormCache
        /// <summary>
        /// The grid's own cache (row decorations are cached under a fixed key, so the form's cache
        /// would share them).
        /// </summary>
        public bool TryGetCacheValue<T>(string key, out T val) where T : class
        {
            lock (this.cache)
            {
                val = this.cache.TryGetValue(key, out var value) ? value as T : null;
                return val != null;
            }
        }

        public void AddCacheValue<T>(string key, T val) where T : class
        {
            lock (this.cache)
            {
                this.cache[key] = val;
            }
        }
        #endregion

        /// <summary>
        /// A grid column as the model sees it.
        /// </summary>
        public class Column : INotifyPropertyChanged
        {
            public Column(string fieldName, UIItem item)
            {
                this.FieldName = fieldName;
                var type = item.DataValueType;
                this.Type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
                this.DropDown = item as IDropWithDisplayAndSelectionSources;
                this.CommandContainers = item.CommandContainers;
                this.ApplyUIMetadata(item.UIMetadata);
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string FieldName { get; }

            public bool Visible { get; set; }

            public bool ReadOnly { get; set; }

            public string Header { get; set; }

            public string ToolTip { get; set; }

            public bool ShowInColumnChooser { get; set; }

            public string ErrorMessage { get; set; }

            public UIMetadata DefaultUIMetadata { get; set; }

            /// <summary>
            /// The cell value type (not nullable).
            /// </summary>
            public Type Type { get; }

            /// <summary>
            /// The value of an empty cell, where it is not the type's default.
            /// </summary>
            public object InitValue { get; set; }

            public IDropWithDisplayAndSelectionSources DropDown { get; }

            public string Mask { get; set; }

            public MaskType MaskType { get; set; }

            public bool MaskUseAsDisplayFormat { get; set; }

            public ObservableCollection<ButtonItem> ButtonItems { get; } = new ObservableCollection<ButtonItem>();

            public CommandContainers CommandContainers { get; }

            public void FirePropertyChanged(string name)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            /// <summary>
            /// Takes the column's settings from its UI metadata.
            /// </summary>
            internal void ApplyUIMetadata(UIMetadata uiMetadata)
            {
                this.DefaultUIMetadata = uiMetadata;
                this.Visible = uiMetadata?.IsVisible ?? true;
                this.ReadOnly = uiMetadata?.IsReadOnly ?? false;
                this.Header = uiMetadata?.VisibleName;
                this.ToolTip = uiMetadata?.Description;
                this.ShowInColumnChooser = uiMetadata?.ShowInColumnChooser ?? true;
                this.ErrorMessage = uiMetadata?.ErrorMessage;
                this.Mask = uiMetadata?.Mask;
                this.MaskType = Enum.TryParse(uiMetadata?.MaskType, true, out MaskType maskType) ? maskType : MaskType.None;
                this.MaskUseAsDisplayFormat = uiMetadata?.MaskUseAsDisplayFormat ?? false;
                foreach (var name in new[] { nameof(this.Visible), nameof(this.ReadOnly), nameof(this.Header), nameof(this.ToolTip), nameof(this.ShowInColumnChooser), nameof(this.ErrorMessage) })
                {
                    this.FirePropertyChanged(name);
                }
            }

            /// <summary>
            /// Writes an IColumnModifyAPI attribute to the UI metadata and takes it back; false for
            /// other attributes.
            /// </summary>
            internal bool ModifyAttribute(string attribute, object value)
            {
                var property = typeof(IColumnModifyAPI).GetProperty(attribute ?? string.Empty);
                if (property == null)
                {
                    return false;
                }

                // A supported attribute with an unusable value leaves the column as it is.
                object typed = property.PropertyType == typeof(bool) ? (bool.TryParse(value?.ToString(), out var flag) ? (object)flag : null) : value as string;
                if (typed != null && this.DefaultUIMetadata != null)
                {
                    typeof(UIMetadata).GetProperty(attribute).SetValue(this.DefaultUIMetadata, typed);
                    this.ApplyUIMetadata(this.DefaultUIMetadata);
                }

                return true;
            }
        }
    }
}
