namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Controls
{
  using DevExpress.Data;
  using DevExpress.Mvvm.UI;
  using DevExpress.Utils;
  using DevExpress.Xpf.Editors;
  using DevExpress.Xpf.Editors.Settings;
  using DevExpress.Xpf.Grid;
  using DevExpress.Xpf.Grid.LookUp;
  using Sage.PL.Common.Controls.Helpers;
  using Sage.PL.Common.Metadata.API.AttributeModification;
  using Sage.PL.Common.Metadata.API.Events;
  using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
  using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
  using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
  using Sage.PL.Common.Tools;
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.Windows.Threading;

  /// <summary>
  /// Progamistyczne ograniczenie działania kontrolki GridControl - nie należy wykorzystywać niedokumentowanych metod i właściwości
  /// </summary>
  /// <seealso cref="DevExpress.Xpf.Grid.GridControl" />
  public class MetaDataGridControl : GridControl, ILayoutProvider, IAttributeModificationSubscriber
  {
    #region IsEditModeProperty

    /// <summary>
    /// Identified the IsEditMode dependency property
    /// </summary>
    public static readonly DependencyProperty IsEditModeProperty =
        DependencyProperty.Register("IsEditMode", typeof(bool), typeof(MetaDataGridControl),
        new PropertyMetadata(false, OnEditModeChanged));

    #endregion IsEditModeProperty

    #region LoadingDataProperty

    /// <summary>
    /// Identified the LoadingData dependency property
    /// </summary>
    public static readonly DependencyProperty LoadingDataProperty =
           DependencyProperty.Register("LoadingData", typeof(bool), typeof(MetaDataGridControl),
               new PropertyMetadata(true, OnLoadingDataChanged));

    #endregion LoadingDataProperty

    #region Fields

    /// <summary>
    /// The edit mode
    /// </summary>
    private bool editMode;

    /// <summary>
    /// The has logical focus
    /// </summary>
    private bool hasLogicalFocus;

    /// <summary>
    /// The postponed restore focused row
    /// </summary>
    private bool postponedRestoreFocusedRow;

    /// <summary>
    /// The restore focused row
    /// </summary>
    private bool? restoreFocusedRow;

    /// <summary>
    /// The restore selected item
    /// </summary>
    private bool restoreSelectedItem;

    /// <summary>
    /// The reset editor value
    /// </summary>
    private string ResetEditorValue;

    /// <summary>
    /// The current grid layout
    /// </summary>
    private string currentGridLayout;

    /// <summary>
    /// The schedule column layout
    /// </summary>
    private string scheduleColumnLayout;

    /// <summary>
    /// The loading data
    /// </summary>
    private bool loadingData = true;

    /// <summary>
    /// The last focused row handle
    /// </summary>
    private int lastFocusedRowHandle = int.MinValue;

    /// <summary>
    /// The previous focused row handle
    /// </summary>
    private int prevFocusedRowHandle = int.MinValue;

    /// <summary>
    /// The update selection lock
    /// </summary>
    private int updateSelectionLock;

    /// <summary>
    /// The columns settings preapered
    /// </summary>
    private bool columnsSettingsPreapered;

    /// <summary>
    /// The forward
    /// </summary>
    private readonly TraversalRequest Forward = new TraversalRequest(FocusNavigationDirection.Next);

    /// <summary>
    /// The backward
    /// </summary>
    private readonly TraversalRequest Backward = new TraversalRequest(FocusNavigationDirection.Previous);

    /// <summary>
    /// The first
    /// </summary>
    private readonly TraversalRequest First = new TraversalRequest(FocusNavigationDirection.First);

    /// <summary>
    /// The last
    /// </summary>
    private readonly TraversalRequest Last = new TraversalRequest(FocusNavigationDirection.Last);

    /// <summary>
    /// The hidden columns
    /// </summary>
    private readonly HashSet<string> hiddenColumns = new HashSet<string>() { "Id", "NodeId", "ParentId", "Guid" };

    #endregion Fields

    #region Ctor

    /// <summary>
    /// Konstruktor
    /// </summary>
    public MetaDataGridControl()
    {
      this.DataContextChanged += this.MetaDataGridControl_DataContextChanged;
      this.CurrentItemChanged += this.MetaDataGridControl_CurrentItemChanged;

      this.SelectionChanged += this.MetaDataGridControl_SelectionChanged;
      this.Loaded += this.MetaDataGridControl_Loaded;
      this.ItemsSourceChanged += this.MetaDataGridControl_ItemsSourceChanged;
      this.FilterChanged += this.MetaDataGridControl_FilterChanged;
      this.EndSorting += this.MetaDataGridControl_EndSorting;
      this.MouseDoubleClick += MetaDataGridControl_MouseDoubleClick;
    }

    #endregion Ctor

    #region Properties

    #region IsEditMode

    /// <summary>
    /// Gets or sets a value indicating whether this instance is edit mode.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is edit mode; otherwise, <c>false</c>.
    /// </value>
    public bool IsEditMode
    {
      get
      {
        return (bool)this.GetValue(IsEditModeProperty);
      }

      set
      {
        this.SetValue(IsEditModeProperty, value);
      }
    }

    #endregion IsEditMode

    #region Logical Focus

    /// <summary>
    /// Called when [edit mode changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void OnEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is MetaDataGridControl control)
        control.OnEditModeChanged(e);
    }

    /// <summary>
    /// Called when [edit mode changed].
    /// </summary>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnEditModeChanged(DependencyPropertyChangedEventArgs e)
    {
      this.editMode = (bool)e.NewValue;

      if (this.View is TableView view)
      {
        if (e.NewValue is bool newValue)
        {
          // Changing NavigationStyle can move the focused row and overwrite lastFocusedRowHandle
          // via CurrentItemChanged, so the handle is saved before the switch and put back after
          // it. ResetFocusedRow then returns focus to that saved row.
          var savedHandle = this.lastFocusedRowHandle;
          view.NavigationStyle = newValue ? GridViewNavigationStyle.Cell : GridViewNavigationStyle.Row;
          this.lastFocusedRowHandle = savedHandle;
          this.ResetFocusedRow();
        }
      }
    }

    #region LoadingData

    /// <summary>
    /// Gets or sets a value indicating whether [loading data].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [loading data]; otherwise, <c>false</c>.
    /// </value>
    public bool LoadingData
    {
      get
      {
        return (bool)this.GetValue(LoadingDataProperty);
      }

      set
      {
        this.SetValue(LoadingDataProperty, value);
      }
    }

    /// <summary>
    /// Called when [loading data changed].
    /// </summary>
    /// <param name="d">The d.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private static void OnLoadingDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      if (d is MetaDataGridControl control)
        control.OnLoadingDataChanged(e);
    }

    /// <summary>
    /// Called when [loading data changed].
    /// </summary>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnLoadingDataChanged(DependencyPropertyChangedEventArgs e)
    {
      this.loadingData = (bool)e.NewValue;

      // Work only starts when loading finishes. It is queued on the dispatcher so the columns
      // exist before edit settings and any saved layout are applied.
      if (!this.loadingData)
      {
        this.Dispatcher.InvokeAsync(() =>
        {
          if (this.DataContext is GridUIItem grid && !this.columnsSettingsPreapered)
            this.PreapereColumnsSettings(grid);

          // A layout requested while data was loading was only stored; it is applied here.
          if (this.scheduleColumnLayout != null)
            this.ScheduleColumnLayoutRestore(this.scheduleColumnLayout);
        });
      }
    }
    #endregion LoadingData

    #region LastFocusedRowHandle

    /// <summary>
    /// Gets or sets the last focused row handle.
    /// </summary>
    /// <value>
    /// The last focused row handle.
    /// </value>
    private int LastFocusedRowHandle
    {
      get
      {
        return this.lastFocusedRowHandle;
      }

      set
      {
        // Only valid handles are stored, except when the grid has no visible rows, so an empty
        // grid can still record an invalid handle. The old value moves to prevFocusedRowHandle,
        // which is the anchor for Shift+click range selection.
        if (this.lastFocusedRowHandle != value && (this.IsValidRowHandle(value) || this.VisibleItemsCount == 0))
        {
          this.prevFocusedRowHandle = this.lastFocusedRowHandle;
          this.lastFocusedRowHandle = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [has logical focus].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [has logical focus]; otherwise, <c>false</c>.
    /// </value>
    public bool HasLogicalFocus
    {
      get
      {
        // On first read, or while false, the state is taken from the view's IsFocusedView.
        // postponedRestoreFocusedRow is set alongside it so that the next setter call still runs
        // the restore, even when the value does not change.
        if (!this.hasLogicalFocus)
        {
          DataViewBase view = this.View;
          if (view != null)
          {
            this.hasLogicalFocus = view.IsFocusedView;
            this.postponedRestoreFocusedRow = this.hasLogicalFocus;
          }
        }

        return this.hasLogicalFocus;
      }

      set
      {
        // Even when the value is unchanged, a pending postponed restore forces this block to run
        // once, so focus gained through the getter still restores the focused row.
        if (value != this.hasLogicalFocus || this.postponedRestoreFocusedRow)
        {
          this.hasLogicalFocus = value;
          this.postponedRestoreFocusedRow = false;
          if (this.hasLogicalFocus)
            this.RestoreFocusedRow(false);
          else
            this.OnLostLogicalFocus();
        }
      }
    }

    public bool StickyFocusMode
    {
      get
      {
        return (this.DataContext as Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel.GridUIItem)?.StickyFocusMode ?? false;
      }
    }

    /// <summary>
    /// Called when [lost logical focus].
    /// </summary>
    private void OnLostLogicalFocus()
    {
      // Clearing CurrentItem hides the focus cue while the grid is not logically focused. A single
      // selected item is cleared and remembered through restoreSelectedItem so RestoreFocusedRow
      // can select it again.
      this.CurrentItem = null;

      // Multi-row selections (two or more items) are kept as they are, because the selection could
      // not be rebuilt from one item.
      if (this.SelectedItem != null && this.SelectedItemsCount < 2)
      {
        this.restoreSelectedItem = true;
        this.SelectedItem = null;
      }
    }

    /// <summary>
    /// Sets the focus.
    /// </summary>
    public void SetFocus()
    {
      if (this.View is not null)
      {
        this.View.Focus();
        this.HasLogicalFocus = true;
      }
    }

    /// <summary>
    /// Gets the selected items count.
    /// </summary>
    /// <value>
    /// The selected items count.
    /// </value>
    private int SelectedItemsCount
    {
      get
      {
        return this.SelectedItems?.Count ?? 0;
      }
    }
    #endregion Logical Focus

    #region Restoring Focus Row

    /// <summary>
    /// Gets or sets a value indicating whether [force restore focused row].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [force restore focused row]; otherwise, <c>false</c>.
    /// </value>
    public bool ForceRestoreFocusedRow { get; set; }

    /// <summary>
    /// Restores the focused row.
    /// </summary>
    /// <param name="reset">if set to <c>true</c> [reset].</param>
    private void RestoreFocusedRow(bool reset)
    {
      // While a mouse button is down the click decides the row, so restoring would fight it unless
      // ForceRestoreFocusedRow is set. Sticky focus mode never restores.
      if ((this.IsMouseDown && !this.ForceRestoreFocusedRow) || this.StickyFocusMode)
        return;

      try
      {
        this.UpdateSelectionLock = true;
        if (this.HasLogicalFocus)
        {
          if (this.View != null)
          {
            this.View.Focus();

            // Nothing is done on an empty grid. Without reset, a row is only chosen when no
            // current item exists.
            if (0 < this.VisibleItemsCount && (reset || this.CurrentItem == null))
            {
              if (this.CurrentItem == null)
              {
                // The fallback order is: last focused row, then the selected item, then the first
                // of several selected items, then the first row.
                if (!this.MoveToRow(this.LastFocusedRowHandle))
                {
                  if (this.SelectedItem != null)
                  {
                    this.CurrentItem = this.SelectedItem;
                  }
                  else if (this.SelectionMode != MultiSelectMode.None && this.SelectedItemsCount > 0)
                  {
                    this.CurrentItem = this.SelectedItems[0];
                  }
                  else
                  {
                    this.MoveToRow(MoveRowDirection.First);
                  }
                }
              }

              if (this.SelectedItem == null)
              {
                if (this.SelectionMode == MultiSelectMode.None)
                {
                  this.SelectedItem = this.CurrentItem;
                }
                else if (this.SelectedItemsCount > 0)
                {
                  this.SelectedItem = this.SelectedItems[0];
                }
                else if (this.IsEditMode && !this.ForceRestoreFocusedRow || this.restoreSelectedItem)
                {
                  this.SelectedItem = this.CurrentItem;
                }

                this.restoreSelectedItem = false;
              }
            }
          }
          else
          {
            // When the view is not built yet, the request is kept and replayed by
            // RestoreFocusedRowAfterLoad from the Loaded handler.
            this.restoreFocusedRow = reset;
            this.OnLostLogicalFocus();
          }
        }
      }
      finally
      {
        this.UpdateSelectionLock = false;
      }
    }

    /// <summary>
    /// Restores the focused row after load.
    /// </summary>
    private void RestoreFocusedRowAfterLoad()
    {
      if (this.restoreFocusedRow.HasValue)
      {
        bool reset = this.restoreFocusedRow.Value;
        // The request is cleared before replaying it, so it runs only once even if
        // RestoreFocusedRow stores it again.
        this.restoreFocusedRow = null;
        this.RestoreFocusedRow(reset);
      }
    }

    /// <summary>
    /// Resets the focused row.
    /// </summary>
    private void ResetFocusedRow()
    {
      try
      {
        this.UpdateSelectionLock = true;
        if (this.HasLogicalFocus)
          this.RestoreFocusedRow(true);
      }
      finally
      {
        this.UpdateSelectionLock = false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether [allow edit current column].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [allow edit current column]; otherwise, <c>false</c>.
    /// </value>
    private bool AllowEditCurrentColumn
    {
      get
      {
        if (this.CurrentColumn == null)
          return false;

        if (this.CurrentColumn.AllowEditing == DefaultBoolean.False)
          return false;

        if (this.CurrentColumn.AllowEditing == DefaultBoolean.Default)
          return this.View?.AllowEditing ?? false;

        return true;
      }
    }

    /// <summary>
    /// Gets the name of the selector column.
    /// </summary>
    /// <value>
    /// The name of the selector column.
    /// </value>
    private string SelectorColumnName
    {
      get
      {
        return "DX$CheckboxSelectorColumn";
      }
    }

    /// <summary>
    /// Mouses the over selection column.
    /// </summary>
    /// <param name="column">The column.</param>
    /// <returns></returns>
    private bool MouseOverSelectionColumn(ColumnBase column)
    {
      return column != null && column.FieldName.Equals(this.SelectorColumnName);
    }

    /// <summary>
    /// Mouses the over selection column.
    /// </summary>
    /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
    /// <returns></returns>
    private bool MouseOverSelectionColumn(MouseEventArgs e)
    {
      if (this.View is TableView view)
      {
        ColumnBase column = view.GetColumnByMouseEventArgs(e);
        return this.MouseOverSelectionColumn(column);
      }

      return false;
    }

    /// <summary>
    /// Resets the selection.
    /// </summary>
    /// <param name="handle">The handle.</param>
    private void ResetSelection(int handle)
    {
      if (this.IsValidRowHandle(handle))
      {
        // The row is reselected only when the selection is not already exactly this one row, so no
        // extra SelectionChanged events are raised.
        if (this.SelectedItemsCount != 1 || this.SelectedItem != this.GetRow(handle))
        {
          this.UnselectAll();
          this.SelectItem(handle);
        }
      }
    }

    /// <summary>
    /// Updates the selection.
    /// </summary>
    /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
    private void UpdateSelection(MouseButtonEventArgs e)
    {
      if (!this.UpdateSelectionLock)
      {
        if (this.View is TableView tableView)
        {
          int mouseRowHandle = tableView.GetRowHandleByMouseEventArgs(e);
          // Clicks on the checkbox selector column are left to the grid, which toggles selection
          // itself.
          if (this.IsValidRowHandle(mouseRowHandle) && !this.MouseOverSelectionColumn(e))
          {
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
              this.ResetSelection(mouseRowHandle);
              return;
            }

            if (Keyboard.Modifiers.Equals(ModifierKeys.Control))
            {
              this.SelectItem(mouseRowHandle);
              return;
            }

            // Shift+click selects a range from the previously focused row to the clicked row.
            // Without a valid anchor, or when the anchor is the clicked row itself, only the
            // clicked row is selected.
            if (Keyboard.Modifiers.Equals(ModifierKeys.Shift))
            {
              this.UnselectAll();

              if (mouseRowHandle != this.prevFocusedRowHandle && this.IsValidRowHandle(this.prevFocusedRowHandle))
              {
                this.SelectRange(this.prevFocusedRowHandle, mouseRowHandle);
                return;
              }

              this.SelectItem(mouseRowHandle);
            }
          }
        }
      }
    }

    /// <summary>
    /// Updates the check box value.
    /// </summary>
    /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
    private void UpdateCheckBoxValue(MouseButtonEventArgs e)
    {
      if (this.IsEditMode)
      {
        if (this.View is TableView tableView && this.DataContext is GridUIItem grid)
        {
          ColumnBase column = tableView.GetColumnByMouseEventArgs(e);
          if (column != null && !column.ReadOnly && column.FieldType == typeof(bool) && !this.MouseOverSelectionColumn(column))
          {
            // workaround - zapobiega przedluzajacej sie edycji wartosci
            if (e.OriginalSource is LightweightCellEditor)
              return;

            var source = e.OriginalSource as DependencyObject;
            if (source != null)
            {
              LightweightCellEditor led = Sage.PL.Common.Controls.Helpers.VisualTreeHelpers.FindAncestor<LightweightCellEditor>(source);
              if (led != null && led.IsEnabled && led.DataContext is EditGridCellData cell)
              {
                // Boolean cells toggle on a single click. A non-bool value, such as DBNull,
                // becomes null rather than true.
                this.SetCellValue(cell, cell.Value is bool value ? (bool?)!value : null);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Mouses the double click to press button workaround.
    /// </summary>
    /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
    private void MouseDoubleClickToPressButtonWorkaround(MouseButtonEventArgs e)
    {
      // With no active editor, a click on a cell button would not reach the button, so the
      // button's command is found and run directly here.
      if (this.IsEditMode && this.View is TableView tableView && this.DataContext is GridUIItem grid)
      {
        if (tableView.ActiveEditor == null)
        {
          ColumnBase column = tableView.GetColumnByMouseEventArgs(e);
          if (column != null)
          {
            var index = this.Columns.IndexOf(column);
            // Grid columns and metadata columns are matched by position, so this only holds while
            // both lists keep the same order.
            if (0 <= index && index < grid.Columns.Count)
            {
              var dataColumn = grid.Columns[index];
              if (0 < dataColumn.ButtonItems.Count)
              {
                var source = (DependencyObject)e.OriginalSource;
                // Loading the cell template content appears meant to materialize the button before
                // the visual tree is searched.
                tableView.CalcHitInfo(source)?.Column.CellTemplate?.LoadContent();
                var buttonBase = LayoutTreeHelper.GetVisualParents(source, null).OfType<ButtonBase>().FirstOrDefault();
                if (buttonBase?.Command != null && buttonBase.Command.CanExecute(null))
                {
                  int rowHandle = tableView.GetRowHandleByMouseEventArgs(e);
                  if (this.IsValidRowHandle(rowHandle))
                  {
                    this.LastFocusedRowHandle = rowHandle;
                    // The row under the mouse is made current in the model before the command
                    // runs, so the command acts on the clicked row.
                    if (grid.CurrentItem == null)
                    {
                      int listIndex = this.GetListIndexByRowHandle(rowHandle);
                      grid.SetCurrentItem(listIndex, true);
                    }
                  }

                  buttonBase.Command.Execute(null);
                  e.Handled = true;
                  return;
                }
              }

              // Lookup cells open their editor with the popup shown, through ShowLookUpEditPopup,
              // which TableView_ShownEditor reads.
              if (dataColumn.DropDown is not null && this.View is not null)
              {
                this.ShowLookUpEditPopup = true;
                this.View.ShowEditor();
              }
            }
          }
        }
      }
    }

    private bool ShowLookUpEditPopup { get; set; } = false;

    /// <summary>
    /// Handles the ShownEditor event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EditorEventArgs"/> instance containing the event data.</param>
    public void TableView_ShownEditor(object sender, EditorEventArgs e)
    {
      if (e.Editor is LookUpEditBase le)
      {
        this.SubscribeEvents(le);

        IDropWithDisplayAndSelectionSources dropSpec = null;
        if (le.DataContext is EditGridCellData editGridCellData)
        {
          if (editGridCellData.Column.DataContext is GridUIItem.Column column)
            dropSpec = column.DropDown;

          if (dropSpec != null)
          {
            // Lets the drop-down filter its items for the row being edited. -1 is passed as the
            // hint when the row has no index yet.
            var rowIndex = this.GetRowIndex(((DataRowView)editGridCellData.Row)?.Row, -1);
            dropSpec.ConfigureGridRow(rowIndex);
          }
        }

        // The popup opens when it was requested, or when auto popup is on (null counts as on) and
        // nothing is selected yet.
        if (ShowLookUpEditPopup || (dropSpec != null && (dropSpec.AutoPopup ?? true) && le.SelectedItem is null))
        {
          le.ShowPopup();
          e.Handled = true;
        }
      }
      else if (e.Editor is TextEditBase textEdit && !string.IsNullOrEmpty(this.ResetEditorValue))
      {
        //workaround - weryfikacja nalezy od razu reseta
        textEdit.Text = this.ResetEditorValue;
      }

      // Both one-shot requests are cleared after every editor is shown, so they never carry over
      // to the next editor.
      this.ResetEditorValue = null;
      this.ShowLookUpEditPopup = false;
    }

    /// <summary>
    /// Handles the HiddenEditor event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EditorEventArgs"/> instance containing the event data.</param>
    public void TableView_HiddenEditor(object sender, EditorEventArgs e)
    {
      if (e.Editor is LookUpEditBase le)
      {
        this.UnsubscribeEvents(le);
        AsyncWaitCursor.Hide();
      }
    }

    public void TableView_Loaded(object sender, RoutedEventArgs e)
    {
      if (this.View.ShowSearchPanelMode == ShowSearchPanelMode.Always && this.View.SearchControl != null)
      {
        // SystemIdle priority delays the focus until layout and rendering are finished, so the
        // search box exists and keeps focus.
        this.Dispatcher.BeginInvoke(new Action(() =>
        {
          this.View.SearchControl.Focus();
        }), DispatcherPriority.SystemIdle);
      }
    }

    /// <summary>
    /// Subscribes the events.
    /// </summary>
    /// <param name="le">The le.</param>
    private void SubscribeEvents(LookUpEditBase le)
    {
      // Unsubscribing first prevents duplicate handlers when the same editor is shown again.
      this.UnsubscribeEvents(le);
    }

    /// <summary>
    /// Unsubscribes the events.
    /// </summary>
    /// <param name="le">The le.</param>
    private void UnsubscribeEvents(LookUpEditBase le)
    {
    }

    /// <summary>
    /// Gets the cell editor.
    /// </summary>
    /// <param name="source">The source.</param>
    /// <returns></returns>
    private LightweightCellEditor GetCellEditor(object source)
    {
      if (source is LightweightCellEditor led)
        return led;

      if (source is DependencyObject visual)
        return Sage.PL.Common.Controls.Helpers.VisualTreeHelpers.FindAncestor<LightweightCellEditor>(visual);

      return null;
    }

    /// <summary>
    /// Gets the cell value.
    /// </summary>
    /// <param name="led">The led.</param>
    /// <returns></returns>
    private object GetCellValue(LightweightCellEditor led)
    {
      if (led?.DataContext is EditGridCellData cell)
      {
        return cell.Value;
      }

      return null;
    }

    private bool IsCellEmpty(string column)
    {
      return this.IsCellEmpty(this.CurrentItem, column);
    }

    private bool IsCellEmpty(object row, string column)
    {
      var value = this.GetCellValue(row, column);
      if (value != null)
      {
        // An int 0 and an empty string count as empty, as does null or any failed read. Other
        // types, such as DBNull, also count as empty.
        if (value is int v)
          return v == 0;

        if (value is string s)
          return string.IsNullOrEmpty(s);
      }

      return true;
    }

    private object GetCellValue(string column)
    {
      return this.GetCellValue(this.CurrentItem, column);
    }

    private object GetCellValue(object row, string column)
    {
      if (row is DataRowView drv && !string.IsNullOrEmpty(column))
      {
        // A missing column makes the indexer throw, and that is treated as no value.
        try
        {
          return drv[column];
        }
        catch (Exception)
        {
        }
      }

      return null;
    }

    /// <summary>
    /// Sets the cell value.
    /// </summary>
    /// <param name="led">The led.</param>
    /// <param name="value">The value.</param>
    private void SetCellValue(LightweightCellEditor led, object value)
    {
      if (led != null && led.IsEnabled && led.DataContext is EditGridCellData cell)
      {
        this.SetCellValue(cell, value);
      }
    }

    /// <summary>
    /// Sets the cell value.
    /// </summary>
    /// <param name="cell">The cell.</param>
    /// <param name="value">The value.</param>
    private void SetCellValue(EditGridCellData cell, object value)
    {
      if (cell != null)
      {
        if (this.DataContext is GridUIItem grid)
        {
          if (cell.Row is DataRowView drv)
          {
            if (drv.Row is GridDataRow gridRow)
            {
              if (cell.Column.DataContext is GridUIItem.Column column)
              {
                // Values are not written to read-only cells. The handle is -1 when the cell has no
                // row data.
                if (GridDataRowHelper.IsReadOnly(column, gridRow))
                  return;

                int rowHandle = cell.RowData?.RowHandle?.Value ?? -1;
                grid.SetCellValue(gridRow, column, value, rowHandle);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the mouse button context.
    /// </summary>
    /// <value>
    /// The mouse button context.
    /// </value>
    private MouseButtonEventArgs MouseButtonContext { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is mouse down.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is mouse down; otherwise, <c>false</c>.
    /// </value>
    public bool IsMouseDown
    {
      get
      {
        return this.MouseButtonContext is not null;
      }
    }

    #endregion Restoring Focus Row

    #endregion Logical Focus

    #endregion Properties

    #region Events

    /// <summary>
    /// Raises the <see cref="E:PreviewMouseRightButtonDown" /> event.
    /// </summary>
    /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
    protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
    {
      try
      {
        // The context is set only for the length of the base call, so IsMouseDown is true only
        // while the click is being processed.
        this.MouseButtonContext = e;
        base.OnPreviewMouseRightButtonDown(e);
      }
      finally
      {
        this.MouseButtonContext = null;
      }
    }

    /// <summary>
    /// Raises the <see cref="E:PreviewMouseLeftButtonDown" /> event.
    /// </summary>
    /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
    protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      try
      {
        this.MouseButtonContext = e;
        if (this.View is TableView view)
        {
          int mouseRowHandle = view.GetRowHandleByMouseEventArgs(e);
          // The row is recorded and the selection updated before the base handler moves focus, so
          // prevFocusedRowHandle still holds the old row for Shift range selection.
          this.LastFocusedRowHandle = mouseRowHandle;

          this.UpdateSelection(e);
        }

        base.OnPreviewMouseLeftButtonDown(e);

        // Checkbox toggling and button handling run after the base handler so they see the cell
        // the grid has just focused.
        this.UpdateCheckBoxValue(e);

        this.MouseDoubleClickToPressButtonWorkaround(e);
      }
      finally
      {
        this.MouseButtonContext = null;
      }
    }

    /// <summary>
    /// Raises the <see cref="E:MouseLeftButtonDown" /> event.
    /// </summary>
    /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      if (this.View.NavigationStyle.Equals(GridViewNavigationStyle.Row))
      {
        // In row navigation the click is marked handled so no cell editor opens. In cell
        // navigation, clicks on decorators or on non-editable columns are handled the same way.
        e.Handled = true;
      }
      else if (this.View.NavigationStyle.Equals(GridViewNavigationStyle.Cell))
      {
        if (e.OriginalSource is Decorator)
        {
          e.Handled = true;
        }
        else if (!this.AllowEditCurrentColumn)
        {
          e.Handled = true;
        }
      }

      base.OnMouseLeftButtonDown(e);
    }

    /// <summary>
    /// Raises the <see cref="E:PreviewKeyDown" /> event.
    /// </summary>
    /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      if (this.View is TableView view && this.DataContext is GridUIItem grid)
      {
        if (e.Key == Key.Down || e.Key == Key.Up)
        {
          bool next = e.Key == Key.Down;

          if (this.IsEditMode)
          {
            // The lookup may be the source itself or the templated parent of one of its parts.
            // While its popup is open, Up and Down go to the popup list.
            var le = (e.OriginalSource as LookUpEditBase) ?? (e.OriginalSource as FrameworkElement)?.TemplatedParent as LookUpEditBase;
            if (le != null && le.IsPopupOpen)
            {
              base.OnPreviewKeyDown(e);
              return;
            }

            // Pressing Down on the last row adds a new row when AutoNewRow is on. If
            // EmptyRowColumnName is set, that column of the current row must not be empty, which
            // stops a chain of blank rows.
            if (!this.TryMoveToRow(next) && next && grid.AutoNewRow && (string.IsNullOrEmpty(grid.EmptyRowColumnName) || !this.IsCellEmpty(grid.EmptyRowColumnName)))
            {
              if (view.ActiveEditor != null)
              {
                // The pending edit is committed first. The add is deferred to Background priority
                // so it runs after the commit has gone through.
                view.CommitEditing();
                this.Dispatcher.BeginInvoke(new Action(this.AddNewRow), DispatcherPriority.Background);
              }
              else
              {
                this.AddNewRow();
              }
            }
          }
          else
          {
            this.MoveToRow(next);
          }

          // Up and Down are always consumed, so the base grid never moves the row a second time.
          e.Handled = true;
          return;
        }

        if (e.Key == Key.Tab)
        {
          if (e.KeyboardDevice.Modifiers.Equals(ModifierKeys.None))
          {
            // Tab moves through the editable columns and wraps to the next row. When there is
            // nothing left, focus leaves the grid, or wraps to the first control if no next
            // control exists.
            if (view.NavigationStyle == GridViewNavigationStyle.Cell && this.IsEditMode && this.MoveToNextColumn())
            {
              view.ShowEditor(true);
              e.Handled = true;
              return;
            }

            if (this.MoveFocus(this.Forward) || this.MoveFocus(this.First))
            {
              e.Handled = true;
              return;
            }
          }
          else if (e.KeyboardDevice.Modifiers.Equals(ModifierKeys.Shift))
          {
            if (view.NavigationStyle == GridViewNavigationStyle.Cell && this.IsEditMode && this.MoveToPreviousColumn())
            {
              view.ShowEditor(true);
              e.Handled = true;
              return;
            }

            if (this.MoveFocus(this.Backward) || this.MoveFocus(this.Last))
            {
              e.Handled = true;
              return;
            }
          }
        }
      }

      base.OnPreviewKeyDown(e);
    }
    #endregion Events

    #region Helpers

    /// <summary>
    /// Adds the new row.
    /// </summary>
    private void AddNewRow()
    {
      if (this.DataContext is GridUIItem grid)
      {
        grid.ExecuteOperation("AddItemToList", "BuildIn,CRUD");
      }
    }

    /// <summary>
    /// Handles the DataContextChanged event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void MetaDataGridControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The model that was replaced lets go of this control, as it does when it is disposed.
      if (e.OldValue is GridUIItem oldGrid && oldGrid != this.DataContext)
      {
        this.Grid_DisposeData(oldGrid, EventArgs.Empty);
      }

      if (this.DataContext is GridUIItem grid)
      {
        // Removing before adding keeps exactly one subscription when the same DataContext is set
        // again.
        grid.CollectionChanged -= this.Grid_CollectionChanged;
        grid.CollectionChanged += this.Grid_CollectionChanged;

        grid.TryEditGridCell -= this.Grid_TryEditCell;
        grid.TryEditGridCell += this.Grid_TryEditCell;

        grid.EndEditGridCell -= Grid_EndEditCell;
        grid.EndEditGridCell += Grid_EndEditCell;

        grid.DisposeData -= this.Grid_DisposeData;
        grid.DisposeData += this.Grid_DisposeData;
      }
    }

    private void Grid_EndEditCell(object sender, EventArgs e)
    {
      if (this.View is TableView view && view.IsEditing)
        this.View.CommitEditing();
    }

    public bool LongOperation => (this.DataContext as GridUIItem)?.LongOperation ?? false; 

    /// <summary>
    /// Tries the change column.
    /// </summary>
    /// <param name="e">The <see cref="TryEditGridCellEventArgs"/> instance containing the event data.</param>
    private void TryChangeColumn(TryEditGridCellEventArgs e)
    {
      if (!string.IsNullOrEmpty(e.Column))
        base.CurrentColumn = this.Columns[e.Column];
    }

    /// <summary>
    /// Handles the TryEditGridCell event of the Grid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="TryEditGridCellEventArgs"/> instance containing the event data.</param>
    private void Grid_TryEditCell(object sender, TryEditGridCellEventArgs e)
    {
      // In sticky focus mode only the column changes. Focus, selection and the editor are left
      // alone.
      if (this.StickyFocusMode)
        this.TryChangeColumn(e);
      else
      {
        if (this.View is TableView view && e.CancelEditor)
        {
          view.HideEditor();
        }

        this.SetFocus();

        if (this.View is TableView focusView)
          this.ResetSelection(focusView.FocusedRowHandle);

        this.TryChangeColumn(e);
        
        if (this.View is TableView editorView)
        {
          if (this.CurrentColumn?.DataContext is GridUIItem.Column column)
          {
            // UIEmptyValues - ewentualna inicjalizacja realizowana w osobnym szablonie - workaround
            if (!string.IsNullOrEmpty(column.DefaultUIMetadata?.ResetEditorValue) && column.Type is not null && column.Type.IsValueType && !LongOperation)
            {
              object emptyValue = column.InitValue ?? Activator.CreateInstance(column.Type);
              if (this.CurrentCellValue is null || this.CurrentCellValue.Equals(emptyValue))
              {
                if (emptyValue.ToString() != column.DefaultUIMetadata.ResetEditorValue)
                {
                  this.ResetEditorValue = column.DefaultUIMetadata.ResetEditorValue;
                }
              }
            }
          }

          editorView.ShowEditor(true);
        }
      }
    }

    /// <summary>
    /// Handles the CollectionChanged event of the Grid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="GridCollectionChangedEventArgs"/> instance containing the event data.</param>
    private void Grid_CollectionChanged(object sender, GridCollectionChangedEventArgs e)
    {
      // The model may raise changes from worker threads. The call is marshalled synchronously so
      // the UI runs it before the model continues.
      if (Application.Current.Dispatcher.CheckAccess())
      {
        this.Grid_CollectionChanged_Implementation(sender, e);
      }
      else
      {
        Application.Current.Dispatcher.Invoke(() =>
        {
          this.Grid_CollectionChanged_Implementation(sender, e);
        });
      }
    }

    /// <summary>
    /// Handles the CollectionChanged event of the Grid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="GridCollectionChangedEventArgs"/> instance containing the event data.</param>
    private void Grid_CollectionChanged_Implementation(object sender, GridCollectionChangedEventArgs e)
    {
      if (!this.LoadingData)
      {
        if (sender is GridUIItem grid)
        {
          if (this.View is TableView tableView)
          {
            if (this.IsEditMode)
            {
              switch (e.Change)
              {
                #region Add New Row
                case Sage.PL.Common.Metadata.API.Enums.GridChangeType.AddNew:
                  // A new row that is already committed, with no item lock, gets the first visible
                  // column, preferring one that passes FirstVisibleColumn(true).
                  if (e.Context is DataRowView drv && !drv.IsNew && !grid.CurrentItemLock && !grid.StickyFocusMode)
                  {
                    string columnName = grid.FirstVisibleColumn(true);
                    bool hasEditableColumn = true;
                    if (string.IsNullOrEmpty(columnName))
                    {
                      columnName = grid.FirstVisibleColumn(false);
                      hasEditableColumn = false;
                    }

                    if (!string.IsNullOrEmpty(columnName))
                    {
                      var gridColumn = this.Columns[columnName];
                      if (gridColumn is not null)
                      {
                        this.CurrentColumn = gridColumn;
                        if (hasEditableColumn)
                        {
                          var index = this.Columns.IndexOf(gridColumn);
                          if (0 <= index && index < grid.Columns.Count)
                          {
                            if (grid.Columns[index].DropDown != null && drv.Row != null)
                            {
                              var cellValue = drv.Row[index];
                              // A lookup cell that is empty (null, whitespace or 0) opens with its
                              // popup shown.
                              ShowLookUpEditPopup = cellValue is null || string.IsNullOrWhiteSpace(cellValue.ToString()) || (cellValue is int intValue && intValue == 0);
                            }
                          }

                          // The editor is opened at Render priority, after the new row has its
                          // containers.
                          this.Dispatcher.BeginInvoke(new Action(() =>
                          {
                            this.SetFocus();
                            tableView.ShowEditor(true);
                          }), DispatcherPriority.Render);
                        }
                      }
                    }
                  }

                  this.UpdateAlternateRows();
                  break;
                #endregion Add New Row

                case Sage.PL.Common.Metadata.API.Enums.GridChangeType.Reset:
                  tableView.Focus();
                  if (0 < this.VisibleItemsCount)
                  {
                    this.MoveToRow(MoveRowDirection.First);
                  }

                  this.UpdateAlternateRows();
                  break;

                case Sage.PL.Common.Metadata.API.Enums.GridChangeType.Append:
                case Sage.PL.Common.Metadata.API.Enums.GridChangeType.Change:
                  this.UpdateAlternateRows();
                  break;
              }
            }
            else if (e.Change == Sage.PL.Common.Metadata.API.Enums.GridChangeType.Append)
            {
              this.UpdateAlternateRows();
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles the CurrentItemChanged event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CurrentItemChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void MetaDataGridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
      if (this.View is TableView view)
        this.LastFocusedRowHandle = view.FocusedRowHandle;

      if (this.CurrentItem != null && !this.HasLogicalFocus)
        this.OnLostLogicalFocus();
    }

    /// <summary>
    /// Handles the SelectionChanged event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="GridSelectionChangedEventArgs"/> instance containing the event data.</param>
    protected virtual void MetaDataGridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {
      if (e.Action == CollectionChangeAction.Remove)
      {
        if (this.SelectionMode != MultiSelectMode.None && this.SelectedItemsCount > 0)
        {
          int[] selectedHandles = this.GetSelectedRowHandles();
          int changedRowHandle = e.ControllerRow;
          // The selected row nearest to the row that changed becomes the current item. The loop
          // stops once the distance grows, which assumes the handles are returned in order.
          int nearestHandle = int.MinValue;
          int minDistance = int.MaxValue;
          foreach (var handle in selectedHandles)
          {
            if (this.IsValidRowHandle(handle))
            {
              int distance = Math.Abs(handle - changedRowHandle);
              if (distance < minDistance)
              {
                minDistance = distance;
                nearestHandle = handle;
              }
              else if (distance > minDistance)
              {
                break;
              }
            }
          }

          object nearestItem = null;
          if (this.IsValidRowHandle(nearestHandle))
            nearestItem = this.GetRow(nearestHandle);

          // When no valid nearest handle is found, the first selected item is used.
          if (nearestItem == null)
            nearestItem = this.SelectedItems[0];

          this.CurrentItem = nearestItem;
        }
        else if (this.SelectedItem != null && this.SelectedItem != this.CurrentItem)
        {
          this.CurrentItem = this.SelectedItem;
        }
        else
        {
          this.CurrentItem = null;
        }
      }

      if (this.DataContext is GridUIItem grid)
      {
        grid.SelectionChanged();
      }
      else if (sender is Control control)
      {
        GridControlExtensions.FindGridUIItem(control)?.SelectionChanged();
      }
    }

    public void MetaDataGridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (this.DataContext is GridUIItem grid && grid.HandleDoubleClick && this.View is TableView view)
      {
        var rowHandle = view.GetRowHandleByMouseEventArgs(e);
        if (this.IsValidRowHandle(rowHandle))
        {
          var presentationSource = e.Device?.ActiveSource ?? PresentationSource.FromVisual(this);
          // A double click is turned into a synthetic Return key press, so it behaves the same as
          // pressing Enter on the row.
          var arg = new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, Key.Return)
          {
            RoutedEvent = Keyboard.KeyDownEvent,
          };
          this.RaiseEvent(arg);
          e.Handled = arg.Handled;
        }
      }
    }

    /// <summary>
    /// Handles the CellValueChanged event of the TableView control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="CellValueChangedEventArgs"/> instance containing the event data.</param>
    public void TableView_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      if (e.Row is DataRowView drv && e.Column != null && !this.loadingData && this.editMode)
      {
        if (sender is Control control)
        {
          var grid = GridControlExtensions.FindGridUIItem(control);
          if (grid is not null)
          {
            var row = drv.Row;
            var value = e.Value;
            // Strings are trimmed before the model sees them. The change flag compares the trimmed
            // value with the old one.
            if (value is string svalue)
              value = svalue.Trim();

            grid.CellChanged(row, e.Column.FieldName, value, !object.Equals(value, e.OldValue));
          }

          // Each change is committed at once, so the model and the grid do not drift apart.
          this.View.CommitEditing();
        }
      }
    }

    /// <summary>
    /// Handles the Loaded event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void MetaDataGridControl_Loaded(object sender, RoutedEventArgs e)
    {
      this.RestoreFocusedRowAfterLoad();

      this.UpdateAlternateRows();

      if (this.DataContext is ILayoutSubscriber layoutSubscriber)
      {
        layoutSubscriber.Register(this);
      }
    }

    /// <summary>
    /// Handles the ItemsSourceChanged event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="ItemsSourceChangedEventArgs"/> instance containing the event data.</param>
    private void MetaDataGridControl_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
    {
      this.UpdateAlternateRows();
    }

    /// <summary>
    /// Handles the FilterChanged event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void MetaDataGridControl_FilterChanged(object sender, RoutedEventArgs e)
    {
      this.UpdateAlternateRows();
    }

    /// <summary>
    /// Handles the EndSorting event of the MetaDataGridControl control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void MetaDataGridControl_EndSorting(object sender, RoutedEventArgs e)
    {
      this.UpdateAlternateRows();
    }

    /// <summary>
    /// Handles the DisposeData event of the Grid control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void Grid_DisposeData(object sender, EventArgs e)
    {
      if (sender is GridUIItem grid)
      {
        // Unsubscribing from every model and drop-down event lets a disposed model let go of this
        // control.
        grid.DisposeData -= this.Grid_DisposeData;
        grid.CollectionChanged -= this.Grid_CollectionChanged;
        grid.TryEditGridCell -= this.Grid_TryEditCell;
        grid.EndEditGridCell -= Grid_EndEditCell;
        if (grid.Columns != null)
        {
          foreach (var c in grid.Columns)
          {
            IDropWithDisplayAndSelectionSources drop = c.DropDown;
            if (drop != null)
            {
              drop.DisplayItemsSourceChanged -= this.DropDown_DisplayItemsSourceChanged;
            }
          }
        }
      }
    }

    /// <summary>
    /// Gets the index of the row.
    /// </summary>
    /// <param name="row">The row.</param>
    /// <param name="hint">The hint.</param>
    /// <returns></returns>
    public int GetRowIndex(DataRow row, int hint = -1)
    {
      if (this.DataContext is GridUIItem grid)
      {
        return grid.GetRowIndex(row, hint);
      }

      return -1;
    }

    /// <summary>
    /// Changes the layout programmatically.
    /// </summary>
    /// <param name="action">The action.</param>
    private void ChangeLayoutProgrammatically(Action action)
    {
      // The remembered layout string is saved and put back after programmatic changes. Any
      // LayoutChanged raised by those changes then does not mark the layout as changed.
      var savedLayout = this.currentGridLayout;
      try
      {
        action();
      }
      finally
      {
        this.currentGridLayout = savedLayout;
      }
    }

    /// <summary>
    /// Restores the layout.
    /// </summary>
    /// <param name="layout">The layout.</param>
    public void RestoreLayout(string layout)
    {
      if (Application.Current.Dispatcher.CheckAccess())
      {
        DoRestoreLayout(layout);
      }
      else
      {
        Application.Current.Dispatcher.Invoke(() =>
        {
          DoRestoreLayout(layout);
        });
      }
    }

    private void DoRestoreLayout(string layout)
    {
      // A null, empty or already applied layout is ignored.
      if (!string.IsNullOrEmpty(layout) && !string.Equals(this.currentGridLayout, layout))
      {
        // ustawienie Visible
        var grid = this.DataContext as GridUIItem;
        if (grid != null)
        {
          this.ChangeLayoutProgrammatically(() =>
          {
            foreach (var col in grid.Columns)
            {
              var gridColumn = this.Columns[col.FieldName];
              if (gridColumn != null && gridColumn.Visible != col.Visible)
              {
                gridColumn.Visible = col.Visible;
              }
            }
          });
        }

        this.ScheduleColumnLayoutRestore(layout);
      }
    }

    /// <summary>
    /// Schedules the column layout restore.
    /// </summary>
    /// <param name="layout">The layout.</param>
    private void ScheduleColumnLayoutRestore(string layout)
    {
      // The layout is stored first. During loading it stays pending until OnLoadingDataChanged
      // applies it. Otherwise it is applied and cleared at once.
      this.scheduleColumnLayout = layout;
      if (!this.loadingData)
      {
        if (!string.IsNullOrEmpty(layout))
        {
          GridLayout.RestoreLayout(this, layout);
          this.currentGridLayout = layout;
        }

        this.scheduleColumnLayout = null;
      }
    }

    /// <summary>
    /// Gets the current layout.
    /// </summary>
    /// <returns></returns>
    public string GetCurrentLayout()
    {
      var layout = string.Empty;
      // Invoke blocks callers on other threads until the layout string is read on the UI thread.
      this.Dispatcher.Invoke(() =>
      {
        layout = GridLayout.GetCurrentLayout(this);
      });
      return layout;
    }

    /// <summary>
    /// Gets a value indicating whether this instance can modify attribute.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    public bool CanModifyAttribute(Dictionary<string, object> parameters)
    {
      if (parameters.TryGetValue("Source", out object objSource))
      {
        if (objSource is UIItem uiItem)
        {
          var column = this.Columns[GridHelpers.GetColumnNameFromUIItem(this.DataContext as GridUIItem, uiItem)];

          return column is not null;
        }
      }

      return false;
    }

    #region ModifyAttribute
    /// <summary>
    /// Modifies the column visible.
    /// </summary>
    /// <param name="col">The col.</param>
    /// <param name="value">if set to <c>true</c> [value].</param>
    private void ModifyColumn_Visible(GridUIItem.Column col, bool value)
    {
      // UIMetadata Cache => api.uimetadata
      var defaultUIMetadata = col.DefaultUIMetadata;
      if (defaultUIMetadata is not null)
        defaultUIMetadata.IsVisible = value;

      col.Visible = value;
      col.FirePropertyChanged("Visible");

      var gridColumn = this.Columns[col.FieldName];
      // Assumes the grid has a column with the same field name. A missing column throws, and
      // ModifyAttribute swallows that exception.
      gridColumn.Visible = value;
    }

    /// <summary>
    /// Modifies the column read only.
    /// </summary>
    /// <param name="col">The col.</param>
    /// <param name="value">if set to <c>true</c> [value].</param>
    private void ModifyColumn_ReadOnly(GridUIItem.Column col, bool value)
    {
      // UIMetadata Cache => api.uimetadata
      var defaultUIMetadata = col.DefaultUIMetadata;
      if (defaultUIMetadata is not null)
        defaultUIMetadata.IsReadOnly = value;

      col.ReadOnly = value;
      col.FirePropertyChanged("ReadOnly");

      var gridColumn = this.Columns[col.FieldName];
      gridColumn.ReadOnly = value;
    }

    /// <summary>
    /// Modifies the column header.
    /// </summary>
    /// <param name="col">The col.</param>
    /// <param name="value">The value.</param>
    private void ModifyColumn_Header(GridUIItem.Column col, string value)
    {
      // UIMetadata Cache => api.uimetadata
      var defaultUIMetadata = col.DefaultUIMetadata;
      if (defaultUIMetadata is not null)
        defaultUIMetadata.VisibleName = value;

      col.Header = value;
      col.FirePropertyChanged("Header");

      var gridColumn = this.Columns[col.FieldName];
      gridColumn.Header = value;
    }

    /// <summary>
    /// Modifies the column tool tip.
    /// </summary>
    /// <param name="col">The col.</param>
    /// <param name="value">The value.</param>
    private void ModifyColumn_ToolTip(GridUIItem.Column col, string value)
    {
      // UIMetadata Cache => api.uimetadata
      var defaultUIMetadata = col.DefaultUIMetadata;
      if (defaultUIMetadata is not null)
        defaultUIMetadata.Description = value;

      col.ToolTip = value;
      col.FirePropertyChanged("ToolTip");

      var gridColumn = this.Columns[col.FieldName];
      gridColumn.HeaderToolTip = value;
    }

    /// <summary>
    /// Modifies the column show in column chooser.
    /// </summary>
    /// <param name="col">The col.</param>
    /// <param name="value">if set to <c>true</c> [value].</param>
    private void ModifyColumn_ShowInColumnChooser(GridUIItem.Column col, bool value)
    {
      // UIMetadata Cache => api.uimetadata
      var defaultUIMetadata = col.DefaultUIMetadata;
      if (defaultUIMetadata is not null)
        defaultUIMetadata.ShowInColumnChooser = value;

      col.ShowInColumnChooser = value;
      col.FirePropertyChanged("ShowInColumnChooser");

      var gridColumn = this.Columns[col.FieldName];
      gridColumn.ShowInColumnChooser = value;
    }

    /// <summary>
    /// Modifies the column error message.
    /// </summary>
    /// <param name="col">The col.</param>
    /// <param name="value">The value.</param>
    private void ModifyColumn_ErrorMessage(GridUIItem.Column col, string value)
    {
      // UIMetadata Cache => api.uimetadata
      var defaultUIMetadata = col.DefaultUIMetadata;
      if (defaultUIMetadata is not null)
        defaultUIMetadata.ErrorMessage = value;

      col.ErrorMessage = value;
      col.FirePropertyChanged("ErrorMessage");

      var gridColumn = this.Columns[col.FieldName];
      // The error message replaces the header tooltip, so it overwrites any Description set
      // through ModifyColumn_ToolTip.
      gridColumn.HeaderToolTip = value;
    }

    /// <summary>
    /// Determines whether [is modifiable property] [the specified attribute].
    /// </summary>
    /// <param name="attribute">The attribute.</param>
    /// <param name="type">The type.</param>
    /// <returns></returns>
    private bool IsModifiableProperty(string attribute, Type type)
    {
      return ModifiableProperties.Contains(attribute);
    }

    /// <summary>
    /// Modifies the attribute.
    /// </summary>
    /// <param name="attribute">The attribute.</param>
    /// <param name="value">The value.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns></returns>
    public bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
    {
      // Only the attribute name decides whether it is supported. True is returned for supported
      // names even when the source, column or value turns out to be unusable.
      if (!this.IsModifiableProperty(attribute, value?.GetType()))
      {
        return false;
      }
      else
      {
        this.Dispatcher.Invoke(() =>
        {
          this.ChangeLayoutProgrammatically(() =>
          {
            if (parameters.TryGetValue("Source", out object objSource))
            {
              if (objSource is UIItem uiItem)
              {
                if (this.DataContext is GridUIItem grid)
                {
                  var column = grid.Columns.FirstOrDefault(x => x.FieldName.Equals(GridHelpers.GetColumnNameFromUIItem(grid, uiItem)));
                  if (column != null)
                  {
                    try
                    {
                      if (attribute == nameof(IColumnModifyAPI.IsVisible))
                      {
                        // Booleans may come as bool or as text that bool.TryParse accepts.
                        // Anything else leaves the column unchanged.
                        bool val = false;
                        if (value is bool bval)
                          val = bval;
                        else if (!bool.TryParse(value?.ToString(), out val))
                          return;

                        this.ModifyColumn_Visible(column, val);
                      }
                      else if (attribute == nameof(IColumnModifyAPI.IsReadOnly))
                      {
                        bool val = false;
                        if (value is bool bval)
                          val = bval;
                        else if (!bool.TryParse(value?.ToString(), out val))
                          return;

                        this.ModifyColumn_ReadOnly(column, val);
                      }
                      else if (attribute == nameof(IColumnModifyAPI.VisibleName))
                      {
                        if (value is string val)
                        {
                          this.ModifyColumn_Header(column, val);
                        }
                      }
                      else if (attribute == nameof(IColumnModifyAPI.Description))
                      {
                        if (value is string val)
                        {
                          this.ModifyColumn_ToolTip(column, val);
                        }
                      }
                      else if (attribute == nameof(IColumnModifyAPI.ShowInColumnChooser))
                      {
                        bool val = false;
                        if (value is bool bval)
                          val = bval;
                        else if (!bool.TryParse(value?.ToString(), out val))
                          return;

                        this.ModifyColumn_ShowInColumnChooser(column, val);
                      }
                      else if (attribute == nameof(IColumnModifyAPI.ErrorMessage))
                      {
                        if (value is string val)
                        {
                          this.ModifyColumn_ErrorMessage(column, val);
                        }
                      }
                    }
                    catch (Exception)
                    {
                    }
                  }
                }
              }
            }
          });
        });
        return true;
      }
    }

    /// <summary>
    /// Layouts the changed.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="Sage.PL.Common.Wpf.Helpers.LayoutChangedEventArgs" /> instance containing the event data.</param>
    public void LayoutChanged(object sender, Sage.PL.Common.Wpf.Helpers.LayoutChangedEventArgs e)
    {
      // Any user layout change clears the remembered layout, so the same saved layout can be
      // restored again later.
      if (e.LayoutChangedTypes?.Count > 0)
        this.currentGridLayout = null;
    }
    #endregion

    #region KeyDown Events

    /// <summary>
    /// Row movement directions.
    /// </summary>
    private enum MoveRowDirection
    {
      Next = 0,
      Previous = 1,
      First = 2,
      Last = 3,
    }

    /// <summary>
    /// Gets or sets a value indicating whether [update selection lock].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [update selection lock]; otherwise, <c>false</c>.
    /// </value>
    private bool UpdateSelectionLock
    {
      get
      {
        // With MultiSelectMode.None the lock always reads as set, so the manual selection code in
        // UpdateSelection never runs for single-select grids and the grid's own selection is left
        // alone.
        return this.updateSelectionLock != 0 || this.SelectionMode == MultiSelectMode.None;
      }

      set
      {
        // This is a counter, not a flag, so nested try/finally pairs (ResetFocusedRow calling
        // RestoreFocusedRow) stay locked until the outermost one releases. Releasing never drops
        // below zero.
        if (value)
        {
          this.updateSelectionLock++;
        }
        else
        {
          if (0 < this.updateSelectionLock)
            this.updateSelectionLock--;
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [ignore shift modifier].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [ignore shift modifier]; otherwise, <c>false</c>.
    /// </value>
    private bool IgnoreShiftModifier { get; set; } = false;

    /// <summary>
    /// Updates the selection.
    /// </summary>
    private void UpdateSelection()
    {
      if (!this.UpdateSelectionLock)
      {
        if (this.View is TableView tableView)
        {
          var modifiers = Keyboard.Modifiers;
          // Tab wrapping to another row must not extend the selection, even though Shift is held
          // for Shift+Tab.
          if (this.IgnoreShiftModifier && modifiers.Equals(ModifierKeys.Shift))
            modifiers = ModifierKeys.None;

          switch (modifiers)
          {
            case ModifierKeys.None:
              this.UnselectAll();
              this.SelectItem(tableView.FocusedRowHandle);
              break;
            // With Ctrl held, moving does not change the selection.
            case ModifierKeys.Control:
              break;
            case ModifierKeys.Shift:
              this.SelectItem(tableView.FocusedRowHandle);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Moves to row.
    /// </summary>
    /// <param name="where">The where.</param>
    private void MoveToRow(MoveRowDirection where)
    {
      if (this.View is TableView view)
      {
        var column = this.CurrentColumn;

        switch (where)
        {
          case MoveRowDirection.Next:
            view.MoveNextRow();
            break;
          case MoveRowDirection.Previous:
            view.MovePrevRow();
            break;
          case MoveRowDirection.First:
            view.MoveFirstRow();
            break;
          case MoveRowDirection.Last:
            view.MoveLastRow();
            break;
        }

        // tylko dla zmiany w selektorze
        if (where <= MoveRowDirection.Last)
          this.UpdateSelection();

        // Moving the focused row can reset the current column, so the column captured before the
        // move is restored here to keep the caret in the same column.
        this.CurrentColumn = column;
      }
    }

    /// <summary>
    /// Moves to row.
    /// </summary>
    /// <param name="next">if set to <c>true</c> [next].</param>
    private void MoveToRow(bool next)
    {
      this.MoveToRow(next ? MoveRowDirection.Next : MoveRowDirection.Previous);
    }

    /// <summary>
    /// Moves to row.
    /// </summary>
    /// <param name="rowHandle">The row handle.</param>
    /// <returns></returns>
    private bool MoveToRow(int rowHandle)
    {
      if (this.IsValidRowHandle(rowHandle) && this.IsRowVisible(rowHandle))
      {
        if (this.View is TableView view)
        {
          var column = this.CurrentColumn;

          int index = this.GetRowVisibleIndexByHandle(rowHandle);
          view.MoveFocusedRow(index);

          this.UpdateSelection();

          if (this.CurrentItem == null)
          {
            this.CurrentItem = this.GetRow(rowHandle);
          }

          this.CurrentColumn = column;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Moves to next column.
    /// </summary>
    /// <param name="editable">if set to <c>true</c> [editable].</param>
    /// <returns></returns>
    private bool MoveToNextColumn(bool editable = true)
    {
      if (this.View is TableView view)
      {
        if (view.VisibleColumns != null && 0 < view.VisibleColumns.Count)
        {
          if (this.CurrentColumn is GridColumn gridColumn && gridColumn.Visible)
          {
            int index = this.NextColumnIndex(gridColumn.ActualVisibleIndex + 1, editable);
            if (0 <= index)
            {
              this.CurrentColumn = view.VisibleColumns[index];
              return true;
            }

            index = this.NextColumnIndex(0, editable);
            // Wrapping to the first editable column only happens when the row actually moved, and
            // that column differs from the current one. Otherwise Tab leaves the grid.
            if (0 <= index && index != gridColumn.ActualVisibleIndex && this.TryMoveToRowIgnoreShift(true))
            {
              this.CurrentColumn = view.VisibleColumns[index];
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Moves to previous column.
    /// </summary>
    /// <param name="editable">if set to <c>true</c> [editable].</param>
    /// <returns></returns>
    private bool MoveToPreviousColumn(bool editable = true)
    {
      if (this.View is TableView view)
      {
        if (view.VisibleColumns != null && 0 < view.VisibleColumns.Count)
        {
          if (this.CurrentColumn is GridColumn gridColumn && gridColumn.Visible)
          {
            int index = this.PreviousColumnIndex(gridColumn.ActualVisibleIndex - 1, editable);
            if (0 <= index)
            {
              this.CurrentColumn = view.VisibleColumns[index];
              return true;
            }

            index = this.PreviousColumnIndex(view.VisibleColumns.Count - 1, editable);
            if (0 <= index && index != gridColumn.ActualVisibleIndex && this.TryMoveToRowIgnoreShift(false))
            {
              this.CurrentColumn = view.VisibleColumns[index];
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Nexts the index of the column.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    private int NextColumnIndex(int index, bool editable)
    {
      if (this.View is TableView view)
      {
        if (view.VisibleColumns != null)
        {
          for (; index < view.VisibleColumns.Count; index++)
          {
            var column = view.VisibleColumns[index];
            if (column is not null)
            {
              if (!editable || !column.ReadOnly)
              {
                if (column.FieldName != this.SelectorColumnName)
                {
                  return index;
                }
              }
            }
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// Previouses the index of the column.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    private int PreviousColumnIndex(int index, bool editable)
    {
      if (this.View is TableView view)
      {
        if (view.VisibleColumns != null)
        {
          for (; 0 <= index; index--)
          {
            var column = view.VisibleColumns[index];
            if (column is not null)
            {
              if (!editable || !column.ReadOnly)
              {
                if (column.FieldName != this.SelectorColumnName)
                {
                  return index;
                }
              }
            }
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// Tries the move to row.
    /// </summary>
    /// <param name="next">if set to <c>true</c> [next].</param>
    /// <returns></returns>
    private bool TryMoveToRow(bool next)
    {
      var handle = this.View?.FocusedRowHandle;
      this.MoveToRow(next);
      var newHandle = this.View?.FocusedRowHandle;
      // The move only counts as done if the focused handle changed, which is how the end of the
      // list is detected.
      return handle != newHandle;
    }

    /// <summary>
    /// Tries the move to row ignore shift.
    /// </summary>
    /// <param name="next">if set to <c>true</c> [next].</param>
    /// <returns></returns>
    private bool TryMoveToRowIgnoreShift(bool next)
    {
      try
      {
        this.IgnoreShiftModifier = true;
        return this.TryMoveToRow(next);
      }
      finally
      {
        this.IgnoreShiftModifier = false;
      }
    }
    #endregion

    #region Row Decorations

    /// <summary>
    /// Gets the visible items count.
    /// </summary>
    /// <value>
    /// The visible items count.
    /// </value>
    public int VisibleItemsCount
    {
      get
      {
        return this.VisibleItems?.Count ?? 0;
      }
    }

    /// <summary>
    /// Creates the rows decorations.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <returns></returns>
    private List<ConditionalDecoration> CreateRowsDecorations(GridUIItem grid)
    {
      var list = new List<ConditionalDecoration>();
      Func<ParameterExpression, string, System.Linq.Expressions.Expression> getValue = (argParam, value) => GetFieldValueExpression(argParam, value, grid);
      list.AddRange(GridStyleHelper.ConvertDecorations(typeof(GridDataRow), grid.DefaultRowUIMetadata.Decorations, getValue));
      return list;
    }

    /// <summary>
    /// Gets the rows decorations.
    /// </summary>
    /// <param name="grid">The grid.</param>
    /// <returns></returns>
    private List<ConditionalDecoration> GetRowsDecorations(GridUIItem grid)
    {
      List<ConditionalDecoration> decorations = null;
      var key = "GetRowsDecorations";
      grid?.TryGetCacheValue<List<ConditionalDecoration>>(key, out decorations);
      // The decorations are built once for each form cache key.
      if (decorations is null)
      {
        decorations = this.CreateRowsDecorations(grid);
        grid?.AddCacheValue<List<ConditionalDecoration>>(key, decorations);
      }

      return decorations;
    }

    /// <summary>
    /// Updates the alternate rows.
    /// </summary>
    private void UpdateAlternateRows()
    {
      this.HideUnnecessaryColumns();

      if (this.View is TableView view)
      {
        if (this.DataContext is GridUIItem grid && !grid.UseDefaultAlternateRowStyle)
        {
          ConditionalDecoration decoration = null;
          if (grid.DefaultRowUIMetadata?.Decorations is not null)
            decoration = this.GetRowsDecorations(grid)?.FirstOrDefault(x => x.DecorationKind == Sage.PL.Common.Interfaces.Enums.GridCellDecorationKind.Background);
          if (decoration is not null)
          {
            if (decoration.Color is not null)
            {
              view.AlternateRowBackground = decoration.Color;
            }

            var fieldName = decoration.GroupPropertyName;
            if (!string.IsNullOrWhiteSpace(fieldName))
            {
              // An unknown grouping field throws instead of shading silently.
              if (grid.Columns.FirstOrDefault(x => x.FieldName == fieldName) is null)
                throw new ArgumentException("Typ danych nie zawiera pola " + fieldName + ".");

              object previous = null;
              int alternateCount = -1;
              for (int index = 0; index < this.VisibleItemsCount; index++)
              {
                if (this.VisibleItems[index] is DataRowView drv && drv.Row is GridDataRow gridRow && gridRow.RowState != DataRowState.Detached)
                {
                  var current = gridRow[fieldName];
                  // Rows are shaded by groups of equal consecutive values, not one by one. For
                  // example, values A, A, B, C, C give counts 0, 0, 1, 2, 2, so only the B row is
                  // alternate.
                  if (!object.Equals(previous, current))
                  {
                    alternateCount++;
                    previous = current;
                  }

                  gridRow.IsAlternateRow = (alternateCount & 1) == 1;
                  // Detached rows are skipped. ChangeRowVersion is called only in the grouped
                  // branch and is what refreshes the row's look.
                  gridRow.ChangeRowVersion();
                }
              }
            }
            else
            {
              for (int index = 0; index < this.VisibleItemsCount; index++)
              {
                if (this.VisibleItems[index] is DataRowView drv && drv.Row is GridDataRow gridRow)
                {
                  // Without a grouping field, rows alternate by visible index: 0 normal, 1
                  // alternate, 2 normal, and so on.
                  gridRow.IsAlternateRow = (index & 1) == 1;
                }
              }
            }
          }
          else
          {
            for (int index = 0; index < this.VisibleItemsCount; index++)
            {
              if (this.VisibleItems[index] is DataRowView drv && drv.Row is GridDataRow gridRow)
              {
                gridRow.IsAlternateRow = (index & 1) == 1;
              }
            }
          }
        }
      }
    }
    #endregion Row Decorations

    #region Columns

    private static string[] ModifiableProperties = { nameof(IColumnModifyAPI.IsVisible), nameof(IColumnModifyAPI.IsReadOnly), nameof(IColumnModifyAPI.VisibleName), nameof(IColumnModifyAPI.Description), nameof(IColumnModifyAPI.ShowInColumnChooser), nameof(IColumnModifyAPI.ErrorMessage) };

    /// <summary>
    /// Hides the unnecessary columns.
    /// </summary>
    private void HideUnnecessaryColumns()
    {
      DataViewBase view = this.View;
      if (view is not null)
        view.ColumnChooserColumns.Where(this.IsHiddenColumn).ForEach(c => c.ShowInColumnChooser = false);
    }

    /// <summary>
    /// Gets the expression that reads a field's value from a row.
    /// </summary>
    /// <param name="argParam">The arg param.</param>
    /// <param name="value">The value.</param>
    /// <param name="grid">The grid.</param>
    /// <returns></returns>
    private System.Linq.Expressions.Expression GetFieldValueExpression(ParameterExpression argParam, string value, GridUIItem grid)
    {
      // Names in decoration expressions come as "[Field]". The brackets are trimmed, and the value
      // is read through the row indexer and converted to the column's type.
      string name = value.Trim('[', ']');
      Type type = grid.Columns.FirstOrDefault(x => x.FieldName == name)?.Type;
      if (type == null)
      {
        throw new ArgumentException("Typ danych nie zawiera pola " + name + ".");
      }

      return System.Linq.Expressions.Expression.Convert(System.Linq.Expressions.Expression.Property(argParam, "Item", System.Linq.Expressions.Expression.Constant(name)), type);
    }

    /// <summary>
    /// Resets the filters.
    /// </summary>
    internal void ResetFilters()
    {
      this.Columns.ForEach((c) =>
        {
          if (c.IsFiltered)
            c.AutoFilterValue = null;
        });

      // Clearing filters also forgets all focus and selection state, so no stale handle is
      // restored into the new set of rows.
      this.lastFocusedRowHandle = int.MinValue;
      this.prevFocusedRowHandle = int.MinValue;
      this.restoreFocusedRow = null;
      this.restoreSelectedItem = false;
      this.hasLogicalFocus = false;

      this.CurrentItem = null;
      this.SelectedItem = null;
      if (this.SelectionMode != MultiSelectMode.None)
        this.SelectedItems?.Clear();
    }

    /// <summary>
    /// Preapereds the columns settings.
    /// </summary>
    /// <param name="grid">The grid.</param>
    private void PreapereColumnsSettings(GridUIItem grid)
    {
      if (grid is not null && grid.Columns.Count > 0)
      {
        // The flag is set only when there are columns, so a grid without columns tries again on
        // the next load.
        this.columnsSettingsPreapered = true;
        foreach (var cdef in grid.Columns)
        {
          this.PreapereColumnSettings(cdef);
        }
      }
    }

    /// <summary>
    /// Preapereds the column settings.
    /// </summary>
    /// <param name="cdef">The cdef.</param>
    private void PreapereColumnSettings(GridUIItem.Column cdef)
    {
      var column = this.Columns[cdef.FieldName];
      if (column is not null)
      {
        BaseEditSettings editSettings = null;
        if (cdef.DropDown != null)
        {
          editSettings = PrepeareLookUpEditSettings(cdef);
        }
        else if (cdef.DefaultUIMetadata is not null)
        {
          editSettings = PreapereEditSettings(cdef);
        }

        if (editSettings is not null)
        {
          column.EditSettings = editSettings;
         // Numeric spin columns filter by value, and all others filter by display text.
         column.ColumnFilterMode = editSettings is SpinEditSettings ? ColumnFilterMode.Value : ColumnFilterMode.DisplayText;
        }
      }
    }

    /// <summary>
    /// Prepeares the look up edit settings.
    /// </summary>
    /// <param name="cdef">The cdef.</param>
    /// <returns></returns>
    private LookUpEditSettings PrepeareLookUpEditSettings(GridUIItem.Column cdef)
    {
      LookUpEditSettings editSettings = null;
      var drop = cdef.DropDown;
      // A lookup editor is created only when display and value members are both set and different.
      // Otherwise the column keeps its default editor.
      if (drop.DisplayMember != drop.ValueMember && !string.IsNullOrEmpty(drop.DisplayMember) && !string.IsNullOrEmpty(drop.ValueMember))
      {
        editSettings = new LookUpEditSettings();
        editSettings.DisplayMember = drop.DisplayMember;
        editSettings.ValueMember = drop.ValueMember;

        if (drop is IDropWithDisplayAndSelectionSources withDisplayDrop)
        {
          editSettings.ItemsSource = withDisplayDrop.DisplayItemsSource;
          // Removing before adding keeps a single handler when the settings are prepared again.
          withDisplayDrop.DisplayItemsSourceChanged -= this.DropDown_DisplayItemsSourceChanged;
          withDisplayDrop.DisplayItemsSourceChanged += this.DropDown_DisplayItemsSourceChanged;
        }
        else
        {
          editSettings.ItemsSource = drop.ItemsSource;
        }
      }

      return editSettings;
    }

    /// <summary>
    /// Preapereds the edit settings.
    /// </summary>
    /// <param name="cdef">The cdef.</param>
    /// <returns></returns>
    private BaseEditSettings PreapereEditSettings(GridUIItem.Column cdef)
    {
      var mask = cdef.Mask;
      var maskType = cdef.MaskType;

      if (maskType != MaskType.None && !string.IsNullOrEmpty(mask))
      {
        if (maskType == MaskType.Numeric)
        {
          return new SpinEditSettings()
          {
            Mask = mask,
            MaskUseAsDisplayFormat = cdef.MaskUseAsDisplayFormat,
            MaskType = maskType,
          };
        }

        return new TextEditSettings()
        {
          Mask = mask,
          MaskUseAsDisplayFormat = cdef.MaskUseAsDisplayFormat,
          MaskType = maskType,
        };
      }

      return null;
    }

    /// <summary>
    /// Handles the DisplayItemsSourceChanged event of the DropDown control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void DropDown_DisplayItemsSourceChanged_Implementation(object sender, EventArgs e)
    {
      if (this.DataContext is GridUIItem grid)
      {
        // to może być wiele kolumn z rożnymi polami wyboru
        var cols = grid.Columns.Where(x => x.DropDown == sender);
        // zmiana źródła danych
        foreach (var cdef in cols)
        {
          var drop = cdef.DropDown;
          if (drop != null)
          {
            var column = this.Columns[cdef.FieldName];
            var editSettings = column?.EditSettings as LookUpEditSettings;
            if (editSettings is not null)
            {
              editSettings.ItemsSource = drop.DisplayItemsSource;
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles the DisplayItemsSourceChanged event of the DropDown control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void DropDown_DisplayItemsSourceChanged(object sender, EventArgs e)
    {
      if (Application.Current.Dispatcher.CheckAccess())
      {
        // Even on the UI thread the update is queued, so the items source changes after the event
        // that raised it has finished.
        this.Dispatcher.InvokeAsync(() =>
        {
          this.DropDown_DisplayItemsSourceChanged_Implementation(sender, e);
        });
      }
      else
      {
        Application.Current.Dispatcher.Invoke(() =>
        {
          this.DropDown_DisplayItemsSourceChanged_Implementation(sender, e);
        });
      }
    }

    #region Ignore
    /// <summary>
    /// Determines whether the column is hidden from the column chooser.
    /// </summary>
    /// <param name="c">The c.</param>
    /// <returns></returns>
    private bool IsHiddenColumn(ColumnBase c)
    {
      return this.hiddenColumns.Contains(c.FieldName);
    }
    #endregion Ignore    
    #endregion
    #endregion
  }
}
