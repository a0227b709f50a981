/*
 * Builds the renderer's UI item tree from data metadata paired with UI metadata. Each builder
 * takes a node type, the data metadata, the parent item and the UI metadata, and returns a
 * concrete item: a drop-down, a toolbar or command container, a dataless label, a complex group, a
 * tab, a grid or a tree grid. The complex, tab, toolbar and grid builders recurse through
 * CreateUIItem for each child field, finding its UI metadata by XPathUI through GetUIMetadata with
 * the same ItemCreatingContext. Server-mode drop-downs share query sources and preloaded sources
 * cached per data relation in view-model dictionaries. Tab changes end pending edits and write the
 * selected tab into the form-state dictionary.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using System.Windows;
using System.IO;

using DevExpress.Xpf.Grid;
using DevExpress.Data.Linq;

using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.Common.Wpf.ViewModel;
using Sage.PL.Common.Wpf.Service;
using Sage.PL.Common.Platform.Scripting.CodeEditor;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Attributes;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.BarItems;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.API.Exceptions;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DataTypes;
using Sage.PL.Common.Tools.Json;
using Sage.PL.Common.Tools.Cryptography;
using Sage.PL.Common.Wpf;
using Sage.PL.Common.Tools.Infrastructure;
using Sage.PL.Common.Interfaces;
using IModalPageManager = Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces.IModalPageManager;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.API.Services.SearchColumnFilter;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers;
using DevExpress.XtraRichEdit.Model;
using Sage.PL.Common.Metadata.Infrastructure.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Messaging;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.FilterPanel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
    {
        /// <summary>
        /// Returns a server-mode lookup only when drop-down options define at least one column and
        /// the node type is one of the four int server-mode types; otherwise it returns null. It
        /// throws when the data source has no name, when the source cannot be resolved or
        /// configured, or when the data type is not int.
        /// </summary>
        private UIItem CreateServerModeDropDownListUIItem(
            UIMetadataNodes itemType, 
            DataMetadataExt metadata, 
            UIItem parent, 
            UIMetadata uiMetadata, 
            object value
            )
        { 
            // Missing options or an empty column list skips the whole block, so the method falls
            // through to return null.
            var options = uiMetadata?.DropDownListOptions;
            if (options != null &&
                (options.Columns?.Count ?? 0) > 0)
            {
                // A null DataSource and a DataSource with an empty name both fail the check below,
                // because it reads the name through a null-conditional.
                var dataSource = metadata.DataRelation.DataSource;
                if (string.IsNullOrEmpty(dataSource?.Name))
                {
                    throw new Exception("Niepoprawna definicja dropa " + metadata.Name);
                }
                // The relation name is the key for both caches. The separate dataSource.Name is
                // used only to resolve the service, so two relations on the same data source get
                // separate cached sources.
                var sourceName = metadata.DataRelation.GetName();

                IServerModeQueryableSource queryableSource;

                // Any exception from resolving or configuring a new source is rethrown with the
                // relation name appended and the original kept as the inner exception.
                try
                {
                    // Only the first item for a relation resolves a source from the service
                    // factory. Its working context, caching flag and relation are set before it is
                    // stored, and later items reuse that configured instance.
                    if (!serverModeQueryableSources.TryGetValue(sourceName, out queryableSource))
                    {
                        queryableSource = serviceFactory.Resolve<IServerModeQueryableSource>(dataSource.Name);
                        queryableSource.WorkingContext = workingContext;
                        queryableSource.CacheQueryables = dataSource.Cache;
                        queryableSource.DataRelation = metadata.DataRelation;
                        serverModeQueryableSources.Add(sourceName, queryableSource); // Każdy element listy ma odwołania do swojego query source
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("Nie zarejestrowano źródła danych " + sourceName, ex);
                }

                // The preloaded source wraps the same queryable source and is also created once
                // per relation name. Every item sharing a relation therefore shares both objects.
                if(!serverModePreloadedSources.TryGetValue(sourceName, out ServerModePreloadedSource preloadedSource))
                { 
                    preloadedSource = new ServerModePreloadedSource(queryableSource);
                    serverModePreloadedSources.Add(sourceName, preloadedSource);
                }

                if (itemType == UIMetadataNodes.LabelWithIntValueServerModeLookUpEdit ||
                    itemType == UIMetadataNodes.IntValueServerModeLookUpEditColumn ||
                    itemType == UIMetadataNodes.LabelWithIntValueRefreshableServerModeLookUpEdit ||
                    itemType == UIMetadataNodes.IntValueRefreshableServerModeLookUpEditColumn
                    )
                {
                    // The value is cast to int? for every server-mode type, so a non-int data type
                    // is rejected here, before any item is built.
                    if (metadata.Type != typeof(int))
                    {
                        throw new Exception("Jedynym wspieranym typem danej dla dropa pracującego w trybie 'Server Mode' jest System.Int32");
                    }

                    ServerModeLabelWithValueAndLookUpEdit serverModeLookUpEdit;

                    // Only the refreshable variants also receive searchColumnFilterService; the
                    // plain variant is built without it.
                    if (itemType == UIMetadataNodes.LabelWithIntValueRefreshableServerModeLookUpEdit
                        || itemType == UIMetadataNodes.IntValueRefreshableServerModeLookUpEditColumn)
                    {
                        serverModeLookUpEdit = new RefreshableServerModeLabelWithIntValueAndLookUpEdit(
                            metadata.Name, CastTo<int?>(value), metadata, uiMetadata, parent, options, queryableSource, preloadedSource, searchColumnFilterService);
                    }
                    else
                    { 
                        serverModeLookUpEdit = new ServerModeLabelWithIntValueAndLookUpEdit(
                            metadata.Name, CastTo<int?>(value), metadata, uiMetadata, parent, options, queryableSource, preloadedSource);
                    }

                    // With a filter panel template, sub-items are built from the template and
                    // their values become filter parameters on the shared query source.
                    if (!string.IsNullOrEmpty(options.FilterPanelTemplate))
                    {
                        // The handler forwards only changes to the Value property. It ignores them
                        // while data is loading, while or after the view model is disposed, when
                        // the args carry the OnlyForWPF tag, or when the sender is not a UIItem.
                        PropertyChangedEventHandler dropDownListFilterValueOnPropertyChanged = (sender, args) =>
                        {
                            if (LoadingData)
                            {
                                return;
                            }

                            if (IsDisposed || IsDisposing)
                            {
                                return;
                            }

                            if (!string.Equals(args.PropertyName, "Value"))
                            {
                                return;
                            }

                            if (args is PropertyChangedExtEventArgs extArgs && extArgs.HasTag("OnlyForWPF"))
                            {
                                return;
                            }

                            var sourceItem = sender as UIItem;
                            if (sourceItem == null)
                            {
                                return;
                            }

                            // A live change passes true as the third argument, while the initial
                            // seeding below passes false.
                            queryableSource.SetFilterParameter(sourceItem.XPath, sourceItem.GetValue(), true);
                        };

                        // The handler goes to CreateSubUIItems together with the template text. A
                        // null result skips seeding and leaves the lookup without filter items.
                        var filterItems = CreateSubUIItems(serverModeLookUpEdit, options.FilterPanelTemplate, dropDownListFilterValueOnPropertyChanged);

                        if (filterItems != null)
                        {
                            // Seeds the query source with the current value of every non-complex
                            // filter item, keyed by its XPath, so the first query already sees the
                            // template's initial values. Complex containers are excluded.
                            filterItems.GetAllUIItemsOfType<UIItem>(false)
                                .Where(x => !(x is ComplexUIItem)).ToList().ForEach(x =>
                                {
                                    queryableSource.SetFilterParameter(x.XPath, x.GetValue(), false);
                                });

                            serverModeLookUpEdit.AddFilterItems(filterItems);
                        }
                    }

                    return serverModeLookUpEdit;
                }
            }

            // Reached when options or columns are absent, or when the node type is not an int
            // server-mode type. A null return lets the caller try another builder.
            return null;
        }

        /// <summary>
        /// Maps each standard drop-down node type to its concrete class. The raw value is cast to
        /// int?, double?, decimal? or string to match the control's value type. Unknown types
        /// return null, and the new-item callback is attached only afterwards.
        /// </summary>
        private UIItem CreateStandardDropDownListUIItem(UIMetadataNodes itemType, DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, object value)
        {

            var options = uiMetadata?.DropDownListOptions;

            // Creating a new dictionary entry is delegated to NewDictionaryValue for this field.
            // Only items implementing ILabelWithValueAndDropDownList receive this callback.
            Func<object, object> newItemSourceFunc = newItemNamePath => this.NewDictionaryValue(metadata, newItemNamePath);
            // The items-source function is built before the switch, so it is created even for node
            // types that end up returning null or that use a different source.
            Func<object, bool, object> itemsSourceFunc = CreateItemsSource(metadata, uiMetadata, parent);
            UIItem uiItem = null;

            switch (itemType)
            {
                case UIMetadataNodes.LabelWithIntValueLookUpEdit:
                    uiItem = new LabelWithIntValueAndLookUpEdit(CastTo<int?>(value), metadata, uiMetadata, parent,
                            itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.IntValueLookUpEditColumn:
                    uiItem = new IntValueAndLookUpEditColumn(CastTo<int?>(value), metadata, uiMetadata, parent,
                            itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.LabelWithTreeListValueLookUpEdit:
                    uiItem = new LabelWithTreeListValueAndLookUpEdit(CastTo<int?>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc, options?.Columns, "Position");
                    break;
                case UIMetadataNodes.LabelWithIntValueComboBoxEdit:
                    uiItem = new LabelWithIntValueAndComboBoxEdit(CastTo<int?>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc);
                    break;
                case UIMetadataNodes.IntValueComboBoxEditColumn:
                    uiItem = new IntValueAndComboBoxEditColumn(CastTo<int?>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc);
                    break;
                case UIMetadataNodes.LabelWithDoubleValueLookUpEdit:
                    uiItem = new LabelWithDoubleValueAndLookUpEdit(CastTo<double?>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.DoubleValueLookUpEditColumn:
                    uiItem = new DoubleValueAndLookUpEditColumn(CastTo<double?>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.LabelWithDoubleValueComboBoxEdit:
                    uiItem = new LabelWithDoubleValueAndComboBoxEdit(CastTo<double?>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                case UIMetadataNodes.DoubleValueComboBoxEditColumn:
                    uiItem = new DoubleValueAndComboBoxEditColumn(CastTo<double?>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc);
                    break;
                case UIMetadataNodes.LabelWithDecimalValueLookUpEdit:
                    uiItem = new LabelWithDecimalValueAndLookUpEdit(CastTo<decimal?>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.DecimalValueLookUpEditColumn:
                    uiItem = new DecimalValueAndLookUpEditColumn(CastTo<decimal?>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.LabelWithDecimalValueComboBoxEdit:
                    uiItem = new LabelWithDecimalValueAndComboBoxEdit(CastTo<decimal?>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                case UIMetadataNodes.DecimalValueComboBoxEditColumn:
                    uiItem = new DecimalValueAndComboBoxEditColumn(CastTo<decimal?>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                case UIMetadataNodes.LabelWithConcatenateListValueLookUpEdit:
                    uiItem = new LabelWithConcatenateListValueAndLookUpEdit(CastTo<string>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.LabelWithStringValueLookUpEdit:
                    uiItem = new LabelWithStringValueAndLookUpEdit(CastTo<string>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.StringValueLookUpEditColumn:
                    uiItem = new StringValueAndLookUpEditColumn(CastTo<string>(value), metadata, uiMetadata, parent,
                        itemsSourceFunc, options?.Columns);
                    break;
                case UIMetadataNodes.LabelWithStringValueComboBoxEdit:
                    // String combo-box variants take value.ToString() and fall back to an empty
                    // string for null. The string lookup variants go through CastTo<string>
                    // instead.
                    uiItem = new LabelWithStringValueAndComboBoxEdit(value?.ToString() ?? "", metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                case UIMetadataNodes.StringValueComboBoxEditColumn:
                    uiItem = new StringValueAndComboBoxEditColumn(value?.ToString() ?? "", metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                // ScriptEditLine reuses the string combo-box column class. Its items come from the
                // column names of the parent metadata rather than from the shared items-source
                // function.
                case UIMetadataNodes.ScriptEditLine:
                    uiItem = new StringValueAndComboBoxEditColumn(value?.ToString() ?? "", metadata, uiMetadata,
                        parent, CreateColumnNamesSource(metadata.Parent, uiMetadata, parent));
                    break;
                case UIMetadataNodes.LabelWithLayoutManagerFilter:
                    // Replaces the field's DataRelation before the item is constructed, using a
                    // filter built from the application module code and the UI metadata name. The
                    // view model itself is passed to the item.
                    metadata.DataRelation = LabelWithLayoutManagerItem.PrepeareFilter(applicationInfo.ModuleCode, uiMetadata.Name);
                    uiItem = new LabelWithLayoutManagerItem(value?.ToString() ?? "", metadata, uiMetadata, parent, itemsSourceFunc, this);
                    break;
                case UIMetadataNodes.LabelWithStringValueTokenComboBoxEdit:
                    uiItem = new LabelWithStringValueAndTokenComboBoxEdit(CastTo<string>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                case UIMetadataNodes.LabelWithStringValueCheckedComboBoxEdit:
                    uiItem = new LabelWithStringValueAndCheckedComboBoxEdit(CastTo<string>(value), metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;
                case UIMetadataNodes.StringValueCheckedComboBoxEditColumn:
                    uiItem = new StringValueAndCheckedComboBoxEditColumn(value?.ToString() ?? "", metadata, uiMetadata,
                        parent, itemsSourceFunc);
                    break;

                default:
                    // Unrecognised node types return here, before the new-item callback is
                    // assigned.
                    return null;
            }
            var dropDownList = uiItem as ILabelWithValueAndDropDownList;
            if (dropDownList != null)
            {
                dropDownList.NewItemSourceFunc = newItemSourceFunc;
            }
            return uiItem;
        }

        /// <summary>
        /// Builds command containers. Top and bottom toolbars are filled with child items here;
        /// context menu, buttons and keyboard-shortcut containers are returned empty. Any other
        /// node type yields null.
        /// </summary>
        private CommandContainerBase CreateCommandContainer(UIMetadataNodes itemType, DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
        {
            CommandContainerBase container = null;

            switch (itemType)
            {
                case UIMetadataNodes.TopToolbar:
                    container = new TopToolbarContainer(metadata, uiMetadata, parent);

                    foreach (var subMetadata in metadata.Fields)
                    {
                        // Fields without UI metadata produce no toolbar item.
                        var subUIMetadata = GetUIMetadata(subMetadata.XPathUI, context);

                        if (subUIMetadata == null)
                        {
                            continue;
                        }

                        // Children whose node name parses as a command item are skipped. A node
                        // name that does not parse to the enum is still built as an ordinary item.
                        if (Enum.TryParse(subUIMetadata.NodeName, out UIMetadataNodes subMetadataNodeName)
                            && subMetadataNodeName.IsCommandItem())
                        {
                            continue;
                        }

                        // The slot is read from the toolbar's own UI metadata, so all children
                        // share it: 2 when ItemsPosition is "Right", otherwise 0.
                        container.AddItem(
                            CreateUIItem(subMetadata, subUIMetadata, container, context),
                            uiMetadata.ItemsPosition == "Right" ? 2 : 0);
                    }
                    break;
                case UIMetadataNodes.BottomToolbar:
                    container = new BottomToolbarContainer(metadata, uiMetadata, parent);

                    foreach (var subMetadata in metadata.Fields)
                    {
                        var subUIMetadata = GetUIMetadata(subMetadata.XPathUI, context);

                        if (subUIMetadata == null)
                        {
                            continue;
                        }

                        // Same filtering as the top toolbar: command items are left out, and
                        // unparsable node names are still built.
                        if (Enum.TryParse(subUIMetadata.NodeName, out UIMetadataNodes subMetadataNodeName) &&
                            subMetadataNodeName.IsCommandItem())
                        {
                            continue;
                        }

                        container.AddItem(CreateUIItem(subMetadata, subUIMetadata, container, context),
                            uiMetadata.ItemsPosition == "Right" ? 2 : 0);
                    }
                    break;
                // The remaining container types are created without children in this method.
                case UIMetadataNodes.ContextMenu:
                    container = new ContextMenuContainer(metadata, uiMetadata, parent);
                    break;
                case UIMetadataNodes.Buttons:
                    container = new ButtonsContainer(metadata, uiMetadata, parent);
                    break;
                case UIMetadataNodes.KeyboardShortcuts:
                    container = new KeyboardShortcutsContainer(metadata, uiMetadata, parent);
                    break;
            }

            return container;
        }

        /// <summary>
        /// Creates items that carry no data value: labels, icons, bars and custom fields. Any other
        /// type returns null.
        /// </summary>
        private UIItem CreateDatalessUIItem(UIMetadataNodes itemType, DataMetadataExt metadata, UIItem parent,
            UIMetadata uiMetadata)
        {
            UIItem uiItem = null;

            switch (itemType)
            {
                case UIMetadataNodes.SimpleLabel:
                    uiItem = new SimpleLabelItem(metadata, uiMetadata, parent);
                    break;
                case UIMetadataNodes.SimpleIcon:
                    uiItem = new SimpleIconItem(metadata, uiMetadata, parent);
                    break;
                case UIMetadataNodes.SimpleBar:
                    uiItem = new SimpleBarItem(metadata, uiMetadata, parent);
                    break;
                case UIMetadataNodes.CustomField:
                    uiItem = new CustomFieldItem(metadata, uiMetadata, parent);
                    break;
            }
            return uiItem;
        }

        private UIItem CreateComplexUIItem(DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
        {
            // Each field is paired with its UI metadata exactly once. The same list goes to
            // ComplexUIItem.Create and drives the loop below, so GetUIMetadata is not called twice
            // per field.
            var fieldsAndUIMetadata = metadata.Fields.Select(x => new Tuple<DataMetadataExt, UIMetadata>(x, GetUIMetadata(x.XPathUI, context))).ToList();

            ComplexUIItem uiItem = ComplexUIItem.Create(metadata, parent, uiMetadata, fieldsAndUIMetadata);

            // isEditMode is nullable. The item's edit mode is overridden only when the context
            // sets it, and otherwise keeps whatever Create gave it.
            if (context.isEditMode != null)
            {
                uiItem.IsEditMode = (bool)context.isEditMode;
            }
            foreach (var fieldAndUIMetadata in fieldsAndUIMetadata)
            {
                var field = fieldAndUIMetadata.Item1;
                var subUIMetadata = fieldAndUIMetadata.Item2;

                if (subUIMetadata == null)
                {
                    continue;
                }

                // Command containers are skipped here, whereas the toolbar loops skip command
                // items. Each builder drops the other kind of command node from its children.
                if (Enum.TryParse(subUIMetadata.NodeName, out UIMetadataNodes nodeName) &&
                    nodeName.IsCommandContainer())
                {
                    continue;
                }

                // Each child is placed in the column named by its UI metadata, with 0 as the
                // default.
                uiItem.AddItem(
                    CreateUIItem(field, subUIMetadata, uiItem, context),
                    subUIMetadata?.Column ?? 0);

            }
            return uiItem;
        }


        /// <summary>
        /// Requires complex metadata. Only complex fields whose UI node name is TabPage become
        /// pages; other fields, and fields without UI metadata, are ignored.
        /// </summary>
        private UIItem CreateTabUIItem(DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
        {
            if (!metadata.IsComplex)
            {
                throw new Exception(String.Format("Błędna struktura UIMetadata: element '{0}'.", UIMetadataNodes.Tab));
            }

            var uiItem = new TabUIItem(metadata.Name, metadata, uiMetadata, parent, this);

            foreach (var subMetadata in from m in metadata.Fields where m.IsComplex select m)
            {
                UIMetadata subUiMetadata = GetUIMetadata(subMetadata.XPathUI, context);
                if (subUiMetadata == null)
                {
                    continue;
                }

                if (subUiMetadata.NodeName == UIMetadataNodes.TabPage.ToString())
                {
                    uiItem.AddItem(CreateUIItem(subMetadata, subUiMetadata, uiItem, context) as ComplexUIItem);
                }
            }

            // Records the initial selected tab before subscribing, so the form state holds a tab
            // name even if the selection never changes.
            UpdateTabInfo(uiItem);
            uiItem.PropertyChanged += OnTabUIItemChanged;

            return uiItem;
        }

        /// <summary>
        /// Reacts only to SelectedIndex changes. StickyTabMode is set during DoEndEdit and reset in
        /// finally, even if ending the edit throws. The new tab name is then stored.
        /// </summary>
        private void OnTabUIItemChanged(object sender, PropertyChangedEventArgs args)
        {
            var uiItem = sender as TabUIItem;
            if(uiItem != null && args.PropertyName == nameof(uiItem.SelectedIndex)) 
            {
                try
                {
                    uiItem.StickyTabMode = true;
                    DoEndEdit();
                }
                finally
                {
                    uiItem.StickyTabMode = false;
                }

                UpdateTabInfo(uiItem);
            }
        }

        private void UpdateTabInfo(TabUIItem tabUIItem)
        {
            // A null tab item or a null tab name is stored as an empty string under the
            // CurrentTabPage key.
            _formStateDictionaryManager.SetValue("CurrentTabPage", tabUIItem?.SelectedTabName ?? string.Empty, true, true);
        }

        /// <summary>
        /// Shared by grids and tree grids. It rebinds the row metadata to position 1, records
        /// column UI paths, moves each field's paths under that row, builds a row template and
        /// creates columns from it. Existing rows are loaded only when the data has children.
        /// </summary>
        private void SetupGridUIItem(GridUIItem gridUIItem, DataMetadataExt metadata, DataMetadataExt rowMetadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
        {
            // The row template is bound to the first position, so every path derived below points
            // at row 1.
            rowMetadata.SetPaths(
                gridUIItem.GetPositionXPath(1),
                gridUIItem.GetPositionUIXPath(1),
                gridUIItem.GetPositionUINameXPath(1));

            // This first pass stores each column's XPathUI by UI name before the second loop
            // resets the field paths through SetPaths.
            foreach (var subMetadata in rowMetadata.Fields)
            {
                // Fields with an empty XPathUI, or without UI metadata, are not registered as
                // columns here.
                var subUIMetadata = !string.IsNullOrEmpty(subMetadata.XPathUI) ? GetUIMetadata(subMetadata.XPathUI, context) : null;

                if (subUIMetadata != null)
                {
                    gridUIItem.ColumnsXPathUI.Add(subUIMetadata.Name, subMetadata.XPathUI);
                }
            }
            foreach (var subMetadata in rowMetadata.Fields)
            {
                // The column name comes from the grid helper, not from the field name directly. It
                // is then joined onto the row's data path and UI-name path and used for the UI
                // path at position 1.
                string columnName = GridHelpers.GetColumnNameFromMetadataExt(gridUIItem, subMetadata);

                subMetadata.SetPaths(
                    XPathExtensions.JoinWithRoot(rowMetadata.XPath, columnName),
                    gridUIItem.GetPositionUIXPath(1, columnName),
                    XPathExtensions.JoinWithRoot(rowMetadata.XPathNameUI, columnName));
            }

            // The template's UI metadata is looked up with the row's freshly set XPathUI. The
            // result is treated as a ComplexUIItem.
            var rowTemplate = CreateUIItem(rowMetadata, GetUIMetadata(rowMetadata.XPathUI, context), gridUIItem, context) as ComplexUIItem;

            foreach (var item in rowTemplate.AllItems)
            {
                // Items with registered modifiers report attribute modifications to the grid
                // rather than to the view model.
                if (item.HasRegisteredModifiers)
                {
                    item.RelatedAttributeModificationSubscriber = gridUIItem;
                }
            }

            // If the template's UI metadata is not a Row node, it is cleared first, so
            // DefaultRowUIMetadata takes whatever the cleared template holds.
            if (rowTemplate.UIMetadata?.NodeName != UIMetadataNodes.Row.ToString())
            {
                rowTemplate.ClearUIMetadata();
            }
            gridUIItem.DefaultRowUIMetadata = rowTemplate.UIMetadata;

            gridUIItem.CreateColumns(rowTemplate);

            // Children are counted in context.data at the grid's data path. With zero children the
            // grid keeps its columns and loads no rows.
            var numberOfChildren = dataToValuesService.GetNumberOfChildren(context.data, metadata.XPath);

            if (numberOfChildren > 0)
            {
                // UI metadata is copied per element only outside large-collection mode. For
                // example, three children call the copy with a count of 3, while large-collection
                // mode copies nothing.
                if (!gridUIItem.LargeCollectionMode)
                {
                    CopyUIMetadataForGridElement(metadata.XPathUI, metadata.TargetType, numberOfChildren);
                }
                // The grid's element is read at its own XPath and handed to LoadGridItems along
                // with the row template.
                var element = dataToValuesService.GetValueByXPath(context.data, gridUIItem.XPath) as XElement;

                gridUIItem.LoadGridItems(element, rowTemplate);
            }
        }

        /// <summary>
        /// Requires complex metadata containing a field whose XPathUI, with its index stripped,
        /// names a Row. The first such field becomes the row template source, and the rest of the
        /// setup is shared with tree grids.
        /// </summary>
        private UIItem CreateGridUIItem(DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
        {
            if (!metadata.IsComplex)
            {
                throw new Exception(String.Format("Błędna struktura UIMetadata: element '{0}'.", UIMetadataNodes.Grid));
            }

            DataMetadataExt rowMetadata = metadata.Fields.Where(x => x.XPathUI.NameWithoutIndex() == UIMetadataNodes.Row.ToString()).FirstOrDefault();

            if (rowMetadata == null)
            {
                throw new Exception(String.Format("Błędna struktura UIMetadata: element '{0}' nie zawiera '{1}'.", UIMetadataNodes.Grid, UIMetadataNodes.Row));
            }

            var uiItem = new GridUIItem(metadata.Name, metadata, uiMetadata, parent, metadata.TargetType, this);

            SetupGridUIItem(uiItem, metadata, rowMetadata, parent, uiMetadata, context);

            return uiItem;
        }

        /// <summary>
        /// Applies the same complex and Row checks as the grid builder. It also verifies the key,
        /// parent and tree-column field names against the row metadata before constructing the tree
        /// grid.
        /// </summary>
        private UIItem CreateTreeGridUIItem(DataMetadataExt metadata, UIItem parent, UIMetadata uiMetadata, ItemCreatingContext context)
        {
            if (!metadata.IsComplex)
            {
                throw new Exception(String.Format("Błędna struktura UIMetadata: element '{0}'.", UIMetadataNodes.TreeGrid));
            }

            DataMetadataExt rowMetadata = metadata.Fields.Where(x => x.XPathUI.NameWithoutIndex() == UIMetadataNodes.Row.ToString()).FirstOrDefault();

            if (rowMetadata == null)
            {
                throw new Exception(String.Format("Błędna struktura UIMetadata: element '{0}' nie zawiera '{1}'.", UIMetadataNodes.TreeGrid, UIMetadataNodes.Row));
            }

            // Each of the three field names from the UI metadata is checked together with the name
            // of the property it came from.
            VerifyTreeUIItemColumn(rowMetadata, uiMetadata.KeyFieldName, "KeyFieldName");
            VerifyTreeUIItemColumn(rowMetadata, uiMetadata.ParentFieldName, "ParentFieldName");
            VerifyTreeUIItemColumn(rowMetadata, uiMetadata.TreeColumnFieldName, "TreeColumnFieldName");

            var uiItem = new TreeGridUIItem(metadata.Name, metadata, uiMetadata, parent, metadata.TargetType, this);

            SetupGridUIItem(uiItem, metadata, rowMetadata, parent, uiMetadata, context);

            return uiItem;
        }
    }
}
