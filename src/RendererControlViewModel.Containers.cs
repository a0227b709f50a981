/*
 * Turns parsed UI metadata into live commands for a rendered form: toolbar buttons and split
 * buttons, bottom-toolbar and container buttons, grid-column buttons, drop-down buttons,
 * context-menu entries and keyboard shortcuts. AddFormCommandItems walks each container type found
 * in the item tree and delegates to CreateButton, CreateMenuItem, CreateGlobalCommand and
 * CreateAndAddDropButton. Drop buttons get a Prism DelegateCommand whose body runs the operation
 * and passes it a UseLinkAction callback; that callback writes the picked id into the control or
 * runs Client.Use and applies the returned data. ValidationClosed re-runs an operation with
 * DontValidate after the user confirms, then drives the follow-up operations.
 */
namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Xml.Linq;
    using System.Xml.XPath;
    using Prism.Commands;
    using Sage.PL.App.Interfaces;
    using Sage.PL.App.Interfaces.Commands;
    using Sage.PL.App.Interfaces.DTO;
    using Sage.PL.App.Interfaces.Enums;
    using Sage.PL.App.Interfaces.Links;
    using Sage.PL.App.Interfaces.Lists;
    using Sage.PL.Common.Controls;
    using Sage.PL.Common.Controls.Commands;
    using Sage.PL.Common.Interfaces;
    using Sage.PL.Common.Interfaces.CardIndex;
    using Sage.PL.Common.Metadata.API;
    using Sage.PL.Common.Metadata.API.DTO;
    using Sage.PL.Common.Metadata.API.Enums;
    using Sage.PL.Common.Metadata.API.Extensions;
    using Sage.PL.Common.Metadata.ApplicationLayer.Server;
    using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
    using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
    using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
    using Sage.PL.Common.Tools;
    using Sage.PL.Common.Wpf.ViewModel;
    using Sage.PL.Navigation.Interfaces;

    public partial class RendererControlViewModel
    {
        /// <summary>
        /// Dodaje command items do toolbara
        /// </summary>
        /// <param name="uiItems">Kolekcja items z toolbara</param>
        protected void AddFormCommandItems(IEnumerable<UIItem> uiItems)
        {
            // The whole method runs inside a PerformanceMeterMAScope named after it and tagged
            // with loadedDataXPath; the scope ends when the using block disposes it, after the
            // input-binding callback at the end.
            using (new PerformanceMeterMAScope("AddFormCommandItems", this.loadedDataXPath))
            {
                // Top toolbars come first; each field of a toolbar's metadata becomes either a
                // Button or a SplitButton command on the toolbar parent's Commands collection.
                IEnumerable<TopToolbarContainer> topToolBarContainers = uiItems.GetAllUIItemsOfType<TopToolbarContainer>();
                foreach (TopToolbarContainer toolBarContainer in topToolBarContainers)
                {
                    foreach (var dataMetadata in toolBarContainer.Metadata.Fields)
                    {
                        // A field is skipped when no operation metadata is found for its XPathUI
                        // or when its NodeName does not parse as a UIMetadataNodes value; node
                        // kinds other than Button and SplitButton are ignored.
                        var uiDataOperation = this.GetOperationUIMetadata(dataMetadata.XPathUI, null);
                        if (uiDataOperation != null && Enum.TryParse(uiDataOperation.NodeName, out UIMetadataNodes nodeName))
                        {
                            // A stateful (toggle) button also needs a state parameter name:
                            // HasState true with a blank StateParameterName is reset to false
                            // here, so every later use of HasState sees the corrected value.
                            uiDataOperation.HasState = uiDataOperation.HasState && !string.IsNullOrWhiteSpace(uiDataOperation.StateParameterName);
                            if (nodeName == UIMetadataNodes.Button)
                            {
                                // Commands can only be added when the toolbar's parent is a
                                // ComplexUIItem with a non-null Commands collection; otherwise
                                // this field produces nothing.
                                var parentItem = toolBarContainer.Parent as ComplexUIItem;
                                var commands = parentItem?.Commands;
                                if (commands != null)
                                {
                                    // The init callback is passed to the command plugin; for
                                    // stateful buttons it asks the form state manager for the
                                    // initial value (StartupState as the start value), and for
                                    // plain buttons it returns null.
                                    Func<bool?> onInit = () => uiDataOperation.HasState ? (bool?)this._formStateDictionaryManager.InitValue(uiDataOperation.StateParameterName, uiDataOperation.StartupState) : (bool?)null;
                                    var cmd = this.CommandsManager.CreateCommandPlugin(toolBarContainer.Parent, uiDataOperation, null, commands, onInit);

                                    // Apply additional properties.
                                    cmd.HeaderInfo = toolBarContainer.ShowLabelOnToolbarButtons || uiDataOperation.HasState ? uiDataOperation.DisplayName : null;
                                    // Labels are forced on for stateful buttons even when the
                                    // toolbar hides labels, matching HeaderInfo above; for example
                                    // ShowLabelOnToolbarButtons false and HasState true still
                                    // shows DisplayName.
                                    cmd.ShowCommandLabel = toolBarContainer.ShowLabelOnToolbarButtons || uiDataOperation.HasState;
                                    cmd.ImageSourceName = uiDataOperation.IconName;
                                    cmd.HasState = uiDataOperation.HasState;
                                    cmd.HeaderInfo2 = uiDataOperation.DisplayName2;
                                    cmd.StateParameterName = uiDataOperation.StateParameterName;
                                    // Right alignment wins if either the operation asks for it or
                                    // the whole toolbar uses "Right"; any other ButtonsAlignment
                                    // value, including null, gives Left unless AlignToRight is
                                    // set.
                                    cmd.HorizontalAlignment = (uiDataOperation.AlignToRight || toolBarContainer.ButtonsAlignment == "Right") ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                                    // A small toolbar lays icon and label side by side; the normal
                                    // toolbar stacks them vertically.
                                    cmd.Orientation = toolBarContainer.SmallToolbar ? Orientation.Horizontal : Orientation.Vertical;
                                    // The test id is "Toolbar:" followed by the data path and
                                    // operation name joined by the Join extension.
                                    cmd.TestId = "Toolbar:" + new[] { uiDataOperation.DataXPath, uiDataOperation.OperationName }.Join();
                                    // The tooltip combines the description with the shortcut text,
                                    // preferring KeyGestureDisplayText and falling back to the raw
                                    // KeyGestureText.
                                    cmd.ToolbarTipContent = TooltipTextHelper.PrepareTooltipText(uiDataOperation.Description, uiDataOperation.KeyGestureDisplayText ?? uiDataOperation.KeyGestureText);

                                    commands.Add(cmd);

                                    // With user settings on, the command's State is kept in step
                                    // with the stored setting under StateParameterName; stored
                                    // values are cast to bool, so a non-bool value throws in the
                                    // callback.
                                    if (uiDataOperation.UseUserSettings)
                                    {
                                        this._formStateDictionaryManager.RegisterSettingItem(uiDataOperation.StateParameterName, state => cmd.State = (bool)state);
                                    }

                                    // Registers the command, its operation metadata and its full
                                    // UI metadata node with AttributeModificationManager as a
                                    // CommandItem.
                                    AttributeModificationManager.RegisterModifier(new CommandItem(cmd, uiDataOperation, GetUIMetadata(dataMetadata.XPathUI, null)));
                                }
                            }

                            // A SplitButton gets a drop-down menu built from its child fields;
                            // only children whose node is a Report become menu entries, and the
                            // others are dropped silently.
                            if (nodeName == UIMetadataNodes.SplitButton)
                            {
                                var parentItem = toolBarContainer.Parent as ComplexUIItem;
                                var commands = parentItem?.Commands;
                                if (commands != null)
                                {
                                    var cardIndexMenuOperations = new List<CardIndexMenuOperation>();
                                    foreach (var reportOperation in dataMetadata.Fields)
                                    {
                                        var childUIDataReportOperation = this.GetOperationUIMetadata(reportOperation.XPathUI, null);
                                        if (childUIDataReportOperation != null && Enum.TryParse(childUIDataReportOperation.NodeName, out UIMetadataNodes reportNodeName) && reportNodeName == UIMetadataNodes.Report)
                                        {
                                            var cardIndexMenuOperation = new CardIndexMenuOperation();
                                            // The entry name nests the child under the split
                                            // button's caption, joining both display names with
                                            // the literal "~/!" marker, e.g. "Print" and "Invoice"
                                            // give "Print~/!Invoice".
                                            cardIndexMenuOperation.NameWithHierarchy = $"{uiDataOperation.DisplayName}~/!{childUIDataReportOperation.DisplayName}";
                                            // The menu entry's hot key is parsed from the child's
                                            // KeyGestureText.
                                            cardIndexMenuOperation.HotKey = KeyGestureHelper.ConvertFromString(childUIDataReportOperation.KeyGestureText);
                                            // The menu operation itself is passed into
                                            // CreateCommand along with the child operation
                                            // metadata.
                                            cardIndexMenuOperation.Command = this.CommandsManager.CreateCommand(toolBarContainer.Parent, childUIDataReportOperation, cardIndexMenuOperation, null, null);
                                            cardIndexMenuOperation.TestId = "Toolbar:" + new[] { uiDataOperation.DataXPath, uiDataOperation.OperationName, childUIDataReportOperation.OperationName }.Join();
                                            // Every report entry gets the same Order of 1, so the
                                            // menu gives them no ranking of its own.
                                            cardIndexMenuOperation.Order = 1;
                                            cardIndexMenuOperations.Add(cardIndexMenuOperation);
                                            AttributeModificationManager.RegisterModifier(new CommandItem(cardIndexMenuOperation, childUIDataReportOperation, GetUIMetadata(reportOperation.XPathUI, null)));
                                        }
                                    }

                                    // The collected entries are wrapped in a
                                    // MenuOperationsRegister and a CardIndexContextMenu, which
                                    // uses the split button's display name for both of its name
                                    // arguments; an empty list still produces a menu.
                                    var contextMenu = new Sage.PL.Common.Application.CardIndexContextMenu(new Sage.PL.Common.Metadata.ApplicationLayer.Services.MenuOperationsRegister(cardIndexMenuOperations), uiDataOperation.DisplayName, uiDataOperation.DisplayName);

                                    // Unlike the Button branch, no init callback is passed and no
                                    // state, alignment label override or user-setting link is
                                    // applied to split buttons.
                                    var cmd = this.CommandsManager.CreateCommandPlugin(toolBarContainer.Parent, uiDataOperation, contextMenu, commands);

                                    // Apply additional properties.
                                    cmd.HeaderInfo = toolBarContainer.ShowLabelOnToolbarButtons ? uiDataOperation.DisplayName : null;
                                    cmd.ImageSourceName = uiDataOperation.IconName;
                                    cmd.HorizontalAlignment = (uiDataOperation.AlignToRight || toolBarContainer.ButtonsAlignment == "Right") ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                                    cmd.Orientation = toolBarContainer.SmallToolbar ? Orientation.Horizontal : Orientation.Vertical;
                                    cmd.TestId = "Toolbar:" + new[] { uiDataOperation.DataXPath, uiDataOperation.OperationName }.Join();
                                    cmd.ToolbarTipContent = TooltipTextHelper.PrepareTooltipText(uiDataOperation.Description, uiDataOperation.KeyGestureDisplayText ?? uiDataOperation.KeyGestureText);

                                    commands.Add(cmd);
                                    AttributeModificationManager.RegisterModifier(new CommandItem(cmd, uiDataOperation, GetUIMetadata(dataMetadata.XPathUI, null)));
                                }
                            }
                        }
                    }
                }

                // Bottom toolbars produce plain buttons: a ComplexUIItem parent gets a button from
                // CreateButton (third argument true), a drop-down list parent gets a drop button,
                // and any other parent gets nothing.
                IEnumerable<BottomToolbarContainer> commandContainers = uiItems.GetAllUIItemsOfType<BottomToolbarContainer>();
                // Create commands for toolbars.
                foreach (BottomToolbarContainer commandContainer in commandContainers)
                {
                    foreach (var dataMetadata in commandContainer.Metadata.Fields)
                    {
                        if (commandContainer.Parent is ComplexUIItem parentItem)
                        {
                            // CreateButton may return null, for instance when the metadata does
                            // not describe a usable button, and then nothing is added.
                            var btnItem = CreateButton(commandContainer.Parent, dataMetadata, true);
                            if (btnItem != null)
                                parentItem.ButtonItems.Add(btnItem);
                        }
                        else if (commandContainer.Parent is IDropDownListCore dropDownItem)
                        {
                            CreateAndAddDropButton(dropDownItem, dataMetadata.XPathUI);
                        }
                    }
                }

                // Buttons containers always add to their parent's ButtonItems and call
                // CreateButton with false as the third argument.
                IEnumerable<ButtonsContainer> buttonsContainers = uiItems.GetAllUIItemsOfType<ButtonsContainer>();
                // Create commands for buttons.
                foreach (ButtonsContainer buttonsContainer in buttonsContainers)
                {
                    foreach (var dataMetadata in buttonsContainer.Metadata.Fields)
                    {
                        var btnItem = CreateButton(buttonsContainer.Parent, dataMetadata, false);
                        if (btnItem != null)
                            buttonsContainer.Parent.ButtonItems.Add(btnItem);
                    }
                }

                // Grid columns carry their own command containers; a column with a drop-down gets
                // drop buttons from its bottom toolbars, and every column gets buttons from its
                // buttons containers.
                IEnumerable<GridUIItem> gridUIItems = uiItems.GetAllUIItemsOfType<GridUIItem>();
                foreach (GridUIItem grid in gridUIItems)
                {
                    foreach (GridUIItem.Column column in grid.Columns)
                    {
                        if (column.DropDown != null)
                        {
                            // Create commands for toolbars.
                            foreach (BottomToolbarContainer commandContainer in column.CommandContainers.GetAllUIItemsOfType<BottomToolbarContainer>())
                            {
                                foreach (var dataMetadata in commandContainer.Metadata.Fields)
                                {
                                    CreateAndAddDropButton(column.DropDown, dataMetadata.XPathUI);
                                }
                            }
                        }

                        foreach (ButtonsContainer buttonsContainer in column.CommandContainers.GetAllUIItemsOfType<ButtonsContainer>())
                        {
                            foreach (var dataMetadata in buttonsContainer.Metadata.Fields)
                            {
                                // Register command. Register action that allows to refresh move left/right buttons when user moves column or when visibility is changed.
                                ButtonItem buttonItem = CreateButton(grid, dataMetadata, false, externalHandling: () => grid.FireButtonsAvailability(), relatedXPath: grid.XPath);
                                if (buttonItem != null)
                                {
                                    column.ButtonItems.Add(buttonItem);
                                }
                            }
                        }
                    }
                }


                // Containers are sorted in descending order of their XPathUI after
                // ReplaceLeaf(""), so a container whose path extends another's comes before it and
                // its entries enter contextMenuItemsAll first.
                IEnumerable<ContextMenuContainer> contextMenuContainers = uiItems.GetAllUIItemsOfType<ContextMenuContainer>().OrderByDescending(x => x.XPathUI.ReplaceLeaf(""));
                foreach (ContextMenuContainer contextMenuContainer in contextMenuContainers)
                {
                    foreach (var dataMetadata in contextMenuContainer.Metadata.Fields)
                    {
                        // The parent is passed as a ComplexUIItem, or null if it is another type;
                        // a null result from CreateMenuItem is skipped.
                        CardIndexMenuOperation cardIndexMenuOperation = CreateMenuItem(contextMenuContainer.Parent as ComplexUIItem, dataMetadata);

                        if (cardIndexMenuOperation != null)
                        {
                            this.contextMenuItemsAll.Add(cardIndexMenuOperation);
                        }
                    }
                }

                // The first item of uiItems is taken as the form's main container; an empty
                // sequence gives null and skips shortcuts, and a first item that is not a
                // ComplexUIItem makes the cast throw.
                var mainContainer = (ComplexUIItem)uiItems.FirstOrDefault();

                if (mainContainer != null)
                {
                    // Keyboard shortcuts are read only from the main container's own command
                    // containers, not from nested items.
                    IEnumerable<KeyboardShortcutsContainer> keyboardShortcutsContainers = mainContainer.CommandContainers.OfType<KeyboardShortcutsContainer>();
                    foreach (KeyboardShortcutsContainer keyboardShortcutsContainer in keyboardShortcutsContainers)
                    {
                        foreach (var gesture in keyboardShortcutsContainer.Metadata.Fields)
                        {
                            // Each gesture field becomes a global command; null results are
                            // skipped and the rest are added to KeyboardShortsuts.
                            CardIndexMenuOperation cardIndexMenuOperation = CreateGlobalCommand(keyboardShortcutsContainer.Parent as ComplexUIItem, gesture);

                            if (cardIndexMenuOperation != null)
                            {
                                this.KeyboardShortsuts.Add(cardIndexMenuOperation);
                            }
                        }
                    }
                }

                // Called last so the input bindings see every context-menu entry and shortcut
                // gathered above; nothing happens when no handler is set.
                this.AddMenuOperationsInputBindings?.Invoke();
            }
        }

        /// <summary>
        /// Completes an operation by running UpdateAndApplyData when the result's
        /// UpdateWithoutValidation test passes; UpdateAndApplyData then receives finalizeAction,
        /// otherwise finalizeAction runs here directly.
        /// </summary>
        private void DoUpdateWithoutValidation(OperationResult result, bool reloading, Action finalizeAction = null)
        {
            if (result.Test("UpdateWithoutValidation", false))
            {
                UpdateAndApplyData(reloading, finalizeAction);
            }
            else
            {
                finalizeAction?.Invoke();
            }
        }

        /// <summary>
        /// Builds the drop-button command for a drop-down backed by a query data source, where the
        /// picked row may be applied as an id or through Client.Use; all work is deferred until the
        /// command executes.
        /// </summary>
        private ICommand CreateServerDropCommand(IDropDownListCore dropDownItem, UIDataOperation operationDetails)
        {
            ICommand command = new DelegateCommand(() =>
            {
                try
                {
                    UIItem uiItem = dropDownItem as UIItem;
                    // The data type is resolved with JoinWithRoot here, while the non-query path
                    // uses DataRelation.DataType as it stands.
                    string dataType = XPathExtensions.JoinWithRoot(dropDownItem.DataRelation.DataType);
                    // The drop-down's UI metadata node is looked up at execute time; without
                    // loaded UI metadata it is null and is passed on as such.
                    XElement uiMetadataXML = this.xUIMetadata?.XPathSelectElement(dropDownItem.XPathUI);
                    // With no link type in the metadata, the query path defaults to ForceId, which
                    // is handled like Id below.
                    LinkType linkType = operationDetails.LinkType ?? LinkType.ForceId;
                    // The callback is handed to the operation as UseLinkAction; it has its own try
                    // block so failures go to HandleException wherever it is invoked.
                    Action<UseLinkData> useLinkAction = data =>
                    {
                        try
                        {
                            // A null selection leaves the control untouched, with no refresh.
                            if (data == null)
                            {
                                return;
                            }

                            using (new WaitCursor())
                            {
                                switch (linkType)
                                {
                                    case LinkType.Id:
                                    case LinkType.ForceId:
                                        // Compared before the value is written; if the picked id
                                        // equals the current one, RefreshValue only updates the
                                        // view, e.g. current 42 and picked 42 gives updateOnlyView
                                        // true.
                                        var oldValEqualsNewVal = data.Id == (int?)uiItem?.GetValue();
                                        var label = dropDownItem as IServerModeLabelWithValueAndDropDownList;
                                        // Server-mode labels take the id through SetCurrentId;
                                        // other items receive it through SetValue with false as
                                        // the second argument.
                                        if (label != null)
                                        {
                                            label.SetCurrentId(data.Id);
                                        }
                                        else
                                        {
                                            uiItem?.SetValue(data.Id, false);
                                        }

                                        this.RefreshValue(uiItem, updateOnlyView: oldValEqualsNewVal);
                                        break;

                                    case LinkType.OnObject:
                                        // For OnObject links, Client.Use is run on the same data
                                        // type with the picked data, so the operation builds the
                                        // linked values from the selection.
                                        Dictionary<string, object> parameters = this.GetOperationParams("Client.Use", uiItem, operationDetails.Tags, new Dictionary<string, object>
                                        {
                                            { "UIMetadataXML", uiMetadataXML },
                                            { "LinkType", linkType },
                                            { "UseLinkData", data },
                                        });
                                        var operationArgs = new ExecuteOperationArgs(dataType, "Client.Use", this.loadedData, parameters);
                                        OperationResult result = this.ExecuteOperation(operationArgs);
                                        if (Result.HasDataResult(result))
                                        {
                                            // ForceUpdateAllFields true means a full update, so
                                            // reloading becomes false for ApplyNewData and the
                                            // update step.
                                            bool reloading = !result.Test("ForceUpdateAllFields", false);
                                            if (dropDownItem is IDropWithDisplayAndSelectionSources dropWithSelectionSource)
                                            {
                                                // Drop-downs with separate display and selection
                                                // sources refresh their cached ids from the picked
                                                // items.
                                                dropWithSelectionSource.UpdateCachedIds(data.Items);
                                            }

                                            if (result.ChangedData?.Count > 0)
                                            {
                                                this.UpdateUIItemsWithChangedData(result.ChangedData, true);
                                            }

                                            // New data is applied only when the result is an
                                            // XDocument; a data result of another type still runs
                                            // the update step.
                                            if (result.ResultData?.GetType() == typeof(XDocument))
                                                this.ApplyNewData(result.ResultData, operationDetails.OperationName, parameters, false, reloading);

                                            this.DoUpdateWithoutValidation(result, reloading);
                                        }

                                        // Finalizing and result handling run whether or not the
                                        // operation returned data; link types other than Id,
                                        // ForceId and OnObject do nothing.
                                        DoFinalizeOperation(result, uiItem);
                                        HandleOperationResult(result);
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.HandleException(ex);
                        }
                    };
                    Dictionary<string, object> operationParams = GetOperationParams(
                        operationDetails.OperationName,
                        uiItem,
                        operationDetails.Tags,
                        new Dictionary<string, object>
                        {
                            { "UIMetadataXML", uiMetadataXML },
                            { "LinkClient", this.anonymousLink },
                            { "LinkType", linkType },
                            { "UseLinkAction", useLinkAction },
                        });
                    // The picker operation runs with the current loadedData; its result is passed
                    // to HandleOperationResult, and selection handling happens only through the
                    // callback.
                    var args = new ExecuteOperationArgs(dataType, operationDetails.OperationName, this.loadedData, operationParams);
                    HandleOperationResult(ExecuteOperation(args));
                }
                catch (Exception ex)
                {
                    this.HandleException(ex);
                }
            });

            return command;
        }

        /// <summary>
        /// Builds the drop-button command for drop-downs not backed by a query; it differs from the
        /// query path in its Id default, its handled link types and how Client.Use results are
        /// applied.
        /// </summary>
        private ICommand CreateDropCommand(IDropDownListCore dropDownItem, UIDataOperation operationDetails)
        {
            ICommand command = new DelegateCommand(() =>
            {
                try
                {
                    UIItem uiItem = dropDownItem as UIItem;
                    XElement uiMetadataXML = this.xUIMetadata?.XPathSelectElement(dropDownItem.XPathUI);
                    // Defaults to Id; ForceId has no case here, so a ForceId link leaves the
                    // selection unused.
                    LinkType linkType = operationDetails.LinkType ?? LinkType.Id;
                    Action<UseLinkData> useLinkAction = data =>
                    {
                        try
                        {
                            using (new WaitCursor())
                            {
                                switch (linkType)
                                {
                                    case LinkType.Id:
                                        if (data != null)
                                        {
                                            // The control is re-read from the drop-down before
                                            // comparing, so the value check uses its current
                                            // state.
                                            uiItem = dropDownItem as UIItem;
                                            bool oldValEqualsNewVal = data.Id == (int?)uiItem?.GetValue();
                                            uiItem?.SetValue(data.Id, false);
                                            RefreshValue(uiItem, updateOnlyView: oldValEqualsNewVal);
                                        }
                                        break;

                                    case LinkType.OnObject:
                                        if (data != null)
                                        {
                                            var parameters = GetOperationParams(
                                                "Client.Use",
                                                uiItem,
                                                operationDetails.Tags,
                                                new Dictionary<string, object>
                                                {
                                                    { "UIMetadataXML", uiMetadataXML },
                                                    { "LinkClient", this.anonymousLink },
                                                    { "LinkType", linkType },
                                                    { "UseLinkData", data },
                                                });

                                            // Here the unmodified DataRelation.DataType is passed,
                                            // and LinkClient is included in the Client.Use
                                            // parameters.
                                            var operationArgs = new ExecuteOperationArgs(dropDownItem.DataRelation.DataType, "Client.Use", this.loadedData, parameters);
                                            OperationResult result = this.ExecuteOperation(operationArgs);
                                            if (Result.HasDataResult(result))
                                            {
                                                // A data result replaces the form's UI metadata
                                                // document; a result that is not an XDocument makes
                                                // the cast throw, which reaches HandleException.
                                                this.xUIMetadata = (XDocument)result.ResultData;
                                                // The order differs from the query path: the
                                                // update-without-validation step runs before
                                                // ApplyNewData, and ApplyNewData always receives
                                                // true for both flags.
                                                this.DoUpdateWithoutValidation(result, true);
                                                this.ApplyNewData(result.ResultData, operationDetails.OperationName, parameters, true, true);
                                            }

                                            this.DoFinalizeOperation(result, uiItem);
                                            HandleOperationResult(result);
                                        }
                                        break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this.HandleException(ex);
                        }
                    };
                    Dictionary<string, object> operationParams = GetOperationParams(
                        operationDetails.OperationName,
                        uiItem,
                        operationDetails.Tags,
                        new Dictionary<string, object>
                        {
                            { "UIMetadataXML", uiMetadataXML },
                            { "LinkClient", this.anonymousLink },
                            { "LinkType", linkType },
                            { "UseLinkAction", useLinkAction },
                        });

                    var args = new ExecuteOperationArgs(dropDownItem.DataRelation.DataType, operationDetails.OperationName, this.loadedData, operationParams);
                    HandleOperationResult(ExecuteOperation(args));
                }
                catch (Exception ex)
                {
                    this.HandleException(ex);
                }
            });

            return command;
        }

        protected RendererControlCommandWrapperPlugin<RendererControlViewModel> CreateDropButtonCommand(IDropDownListCore dropDownItem, UIDataOperation operationDetails)
        {
            ICommand command = null;
            // A data source of type "Query" selects the server command; a missing data source or
            // any other type selects the plain one.
            if (dropDownItem.DataRelation.DataSource?.Type == "Query")
            {
                command = this.CreateServerDropCommand(dropDownItem, operationDetails);
            }
            else
            {
                command = this.CreateDropCommand(dropDownItem, operationDetails);
            }

            // The returned wrapper carries the operation's key gesture, parsed from
            // KeyGestureText, alongside the command.
            return new RendererControlCommandWrapperPlugin<RendererControlViewModel>(command, KeyGestureHelper.ConvertFromString(operationDetails.KeyGestureText));
        }

        protected void ValidationClosed(MessageResult result, UIItem uiItem, DataOperation operation, byte? nextOpIndex)
        {
            // The answer is stored even when it is not Yes; only Yes continues, and any other
            // answer ends the operation here.
            this.ValidationMessageResult = result;
            if (result.Equals(MessageResult.Yes))
            {
                var parameters = new Dictionary<string, object>();
                parameters.Add("DontValidate", true);
                // The operation is run again with DontValidate set, starting from nextOpIndex; the
                // same parameters dictionary is reused for the follow-up operations, so they also
                // skip validation.
                var (closeForm, resultOperation, operationResult) = this.ExecuteOperation(uiItem, operation, parameters, nextOpIndex);

                // When the form closes, no follow-up operations run.
                if (closeForm)
                {
                    return;
                }

                var uiOperation = operation as UIDataOperation;
                // If the first entry in NextOperations, after splitting on the separators and
                // trimming, is "Close", the chain stops here; e.g. a list starting with Close runs
                // nothing further.
                if (uiOperation != null && !string.IsNullOrEmpty(uiOperation.NextOperations) && uiOperation.NextOperations.Split(_OperationNameSeparators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).FirstOrDefault().Trim().Equals("Close"))
                {
                    return;
                }

                this.ExecuteNextOperations(uiItem, resultOperation, operationResult, parameters);
            }
        }

        private void ExecuteNextOperations(UIItem uiItem, DataOperation operation, OperationResult operationResult, Dictionary<string, object> parameters)
        {
            // Runs follow-ups by index from 0 for as long as CanExecuteNextOperation allows; each
            // step's returned operation replaces the current one, while the first OperationResult
            // is checked on every pass.
            for (byte index = 0; CanExecuteNextOperation(operation, operationResult, index); index++)
            {
                var executionResult = this.ExecuteOperation(uiItem, operation, parameters, index);
                // A step that closes the form ends the chain at once.
                if (executionResult.CloseForm)
                {
                    return;
                }

                operation = executionResult.Operation;
            }
        }

        /// <summary>
        /// Holds value of property MessageResult.
        /// </summary>
        protected MessageResult ValidationMessageResult { get; set; }

        protected void CreateAndAddDropButton(IDropDownListCore dropDownItem, string xPathUI)
        {
            // Only Button nodes become drop buttons; missing metadata or any other node type adds
            // nothing.
            UIDataOperation uiDataOperation = this.GetOperationUIMetadata(xPathUI, null);

            if (uiDataOperation != null && Enum.TryParse(uiDataOperation.NodeName, out UIMetadataNodes nodeName) && nodeName == UIMetadataNodes.Button)
            {
                ButtonItem buttonItem = new ButtonItem(uiDataOperation.OperationName, uiDataOperation.DisplayName, CreateDropButtonCommand(dropDownItem, uiDataOperation), uiDataOperation, null)
                {
                    XPathUI = xPathUI,
                    XPath = new[] { dropDownItem.XPath, uiDataOperation.DataXPath }.Join(),
                    Style = uiDataOperation.Style,
                };

                dropDownItem.DropButtonItems.Add(buttonItem);
                // The drop-down also gets a default-command factory that builds commands the same
                // way; it is reassigned for each button added.
                dropDownItem.CreateDefaultCommand = (x, y) => this.CreateDropButtonCommand(x, y);
            }
        }
    }
}
