using DevExpress.Xpf.Grid;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Controls;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.View
{
    /// <summary>
    /// Plain view of a RendererControlViewModel or RendererPopupViewModel (its DataContext).
    /// </summary>
    public partial class RendererControlView : UserControl
    {
        /// <summary>
        /// The grid column last set up for each model column; weak, so the columns of items that a
        /// reload replaced are not kept alive by the view.
        /// </summary>
        private readonly ConditionalWeakTable<GridUIItem.Column, GridColumn> gridColumns = new ConditionalWeakTable<GridUIItem.Column, GridColumn>();

        public RendererControlView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Follows the new view model's AddMenuOperationsInputBindings and shows what it has built
        /// so far.
        /// </summary>
        private void View_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is RendererControlViewModel oldModel)
            {
                oldModel.AddMenuOperationsInputBindings -= this.Model_AddMenuOperationsInputBindings;
            }
            if (e.NewValue is RendererControlViewModel newModel)
            {
                newModel.AddMenuOperationsInputBindings += this.Model_AddMenuOperationsInputBindings;
            }
            this.Model_AddMenuOperationsInputBindings();
        }

        /// <summary>
        /// Shows the form's commands and gives each shortcut, context-menu entry, form button and
        /// toolbar command with a key gesture a key binding that runs its command, in place of the
        /// last load's.
        /// </summary>
        private void Model_AddMenuOperationsInputBindings()
        {
            var model = this.DataContext as RendererControlViewModel;
            this.CommandsBar.ItemsSource = model?.Commands;
            this.InputBindings.Clear();
            if (model == null)
            {
                return;
            }
            foreach (var shortcut in model.KeyboardShortsuts)
            {
                this.AddKeyBinding(shortcut.Command, shortcut.HotKey);
            }
            this.AddMenuKeyBindings(model.ContextMenuItemsAll);
            foreach (var item in model.UIItems.GetAllComplexUIItems())
            {
                foreach (var command in item.Commands)
                {
                    this.AddKeyBinding(command, command.KeyGesture);
                }
                // Every container's form buttons with those of its multi-buttons, as the model's
                // ButtonItemsAll lists them for the root.
                foreach (var button in item.ButtonItems.Concat(item.ButtonItems.OfType<MultiButtonItem>().SelectMany(x => x.ButtonItems)))
                {
                    this.AddKeyBinding(button.Command, button.KeyGesture as KeyGesture);
                }
            }
        }

        /// <summary>
        /// Binds the context-menu entries' key gestures, and those of their sub-entries.
        /// </summary>
        private void AddMenuKeyBindings(IEnumerable<CardIndexMenuOperation> entries)
        {
            foreach (var entry in entries)
            {
                this.AddKeyBinding(entry.Command, entry.HotKey);
                this.AddMenuKeyBindings(entry.CardIndexMenuOperations);
            }
        }

        /// <summary>
        /// Adds a key binding that runs the command, when there is a gesture.
        /// </summary>
        private void AddKeyBinding(ICommand command, KeyGesture gesture)
        {
            if (gesture != null)
            {
                this.InputBindings.Add(new KeyBinding(command, gesture));
            }
        }

        /// <summary>
        /// Fills the context menu with the entries shown over the form; with none, no menu opens.
        /// </summary>
        private void View_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var model = this.DataContext as RendererControlViewModel;
            model?.PrepereVisibleContextMenuItems();
            model?.RefreshContextMenu();
            if (model == null || model.ContextMenuItems.Count == 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gives the hosted grid one column per model column, in the model's order, with the model
        /// column as DataContext, which it follows from then on; hooks the grid's editing handlers
        /// to its view.
        /// </summary>
        private void GridHost_Initialized(object sender, EventArgs e)
        {
            var control = (MetaDataGridControl)((Border)sender).Child;
            control.Columns.Clear();
            if (((Border)sender).DataContext is GridUIItem grid)
            {
                var view = (TableView)control.View;
                view.CellValueChanged -= control.TableView_CellValueChanged;
                view.CellValueChanged += control.TableView_CellValueChanged;
                view.ShownEditor -= control.TableView_ShownEditor;
                view.ShownEditor += control.TableView_ShownEditor;
                view.HiddenEditor -= control.TableView_HiddenEditor;
                view.HiddenEditor += control.TableView_HiddenEditor;
                view.Loaded -= control.TableView_Loaded;
                view.Loaded += control.TableView_Loaded;
                foreach (var column in grid.Columns)
                {
                    var gridColumn = new GridColumn
                    {
                        FieldName = column.FieldName,
                        FieldType = column.Type,
                        Header = column.Header,
                        HeaderToolTip = column.ToolTip,
                        Visible = column.Visible,
                        ReadOnly = column.ReadOnly,
                        ShowInColumnChooser = column.ShowInColumnChooser,
                        DataContext = column
                    };
                    control.Columns.Add(gridColumn);
                    this.gridColumns.AddOrUpdate(column, gridColumn);
                    column.PropertyChanged -= this.GridColumnModel_PropertyChanged;
                    column.PropertyChanged += this.GridColumnModel_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gives a model column's changed header, tooltip, visibility, read-only state or column
        /// chooser setting to the grid column last set up for it.
        /// </summary>
        private void GridColumnModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var column = (GridUIItem.Column)sender;
            this.gridColumns.TryGetValue(column, out var gridColumn);
            switch (e.PropertyName)
            {
                case nameof(column.Header):
                    gridColumn.Header = column.Header;
                    break;
                case nameof(column.ToolTip):
                    gridColumn.HeaderToolTip = column.ToolTip;
                    break;
                case nameof(column.Visible):
                    gridColumn.Visible = column.Visible;
                    break;
                case nameof(column.ReadOnly):
                    gridColumn.ReadOnly = column.ReadOnly;
                    break;
                case nameof(column.ShowInColumnChooser):
                    gridColumn.ShowInColumnChooser = column.ShowInColumnChooser;
                    break;
            }
        }

        /// <summary>
        /// Sets the hosted grid up again for the Border's new DataContext.
        /// </summary>
        private void GridHost_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.GridHost_Initialized(sender, EventArgs.Empty);
        }
    }
}
