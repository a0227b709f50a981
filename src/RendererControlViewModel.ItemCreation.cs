/*
 * Builds the parameter dictionaries sent with data operations, runs the custom close and load-time
 * Edit flows, switches the form between view and edit mode, reloads a record by id, and builds and
 * focuses the tree of UI items. GetOperationParams is called before each ExecuteOperation call in
 * this code, so every operation sees the record id, edit flag, lock state, form state and, for
 * updates, the changed XPaths. ReloadDataAsync holds the LoadingData flag for one load at a time
 * and applies the new data on uiTaskScheduler. AddUIItem starts a recursive CreateUIItem pass that
 * picks an item type from the UI metadata node name, then attaches change handlers, command
 * containers, attribute modifiers and expressions to each item. Focus changes are queued on the
 * WPF dispatcher, so they run after layout rather than inside the calling method.
 */
using Prism.Ioc;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Notification;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Wpf.Prism;
using Sage.PL.Common.Wpf.Prism.Extensions;
using Sage.PL.Common.Wpf.ViewModel;
using Lorvomex.Common.PrismLayer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using DevExpress.Xpf.Grid;
using Sage.PL.Common.Metadata.API.Services.Scripting;
using Sage.PL.Common.Metadata.API.Services.Scripting.Intellisense;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.IOC;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces.View;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Options.Reports;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.View.Forms;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Views;
using Sage.PL.Common.Platform.Scripting.CodeIntellisense;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
    {
        #region OperationParams
        /// <summary>
        /// Keys are added in a fixed order, and the computed keys take precedence over caller
        /// input: Id, IsEdited and ModuleCode first, then grid selection, LastOperationResult,
        /// tags, notification name and lock state, then any inputParams keys not already present.
        /// Operation-specific keys such as ChangedDataXPaths, UIMetadataXML and OriginalLoadedData
        /// are added only after that merge.
        /// </summary>
        protected Dictionary<string, object> GetOperationParams(string operationName, UIItem uiItem = null, string operationTags = null, Dictionary<string, object> inputParams = null, bool? isEdited = null, bool needsBusyIndicator = false)
        {
            // A null isEdited falls back to the current IsEditMode, so callers pass a value only
            // to override it.
            Dictionary<string, object> operationParams = new Dictionary<string, object>
            {
                { "Id", GetRecordId() },
                { "IsEdited", isEdited ?? IsEditMode },
                { "ModuleCode", applicationInfo?.ModuleCode }
            };

            // Only grid items add selection keys; for any other item, or for null, SelectedItems,
            // FocusedItem and ListItemName are not present at all.
            if (uiItem is GridUIItem gridUIItem)
            {
                operationParams.Add("SelectedItems", gridUIItem.GetSelectedRowsIndexes());
                operationParams.Add("FocusedItem", gridUIItem.GetFocusedRowIndex());
                operationParams.Add("ListItemName", gridUIItem.ItemName);
            }

            operationParams.Add("LastOperationResult", lastOperationResult);

            if (!string.IsNullOrEmpty(operationTags))
                operationParams.Add("CommandOperationTags", operationTags);

            if (!string.IsNullOrEmpty(NotificationDataName))
                operationParams.Add("NotificationDataName", NotificationDataName);

            operationParams.Add("LockOwner", LockOwner);
            operationParams.Add("LockType", LockType);
            operationParams.Add("QueryLock", QueryLock);

            // The key is added only when locks are held. ToList copies the current contents into a
            // new list, so later changes to LockedResources do not show in this dictionary.
            if (LockedResources.Any())
                operationParams.Add("#LockedResources", LockedResources.ToList());

            if (inputParams != null)
            {
                foreach (KeyValuePair<string, object> inputParam in inputParams)
                {
                    // Existing keys are skipped, not overwritten. For example, an inputParams
                    // entry "Id" = 5 is ignored because Id was already set from GetRecordId().
                    if (!operationParams.ContainsKey(inputParam.Key))
                        operationParams[inputParam.Key] = inputParam.Value;
                }
            }

            // Runs after the merge, so the form state manager receives the full dictionary built
            // so far.
            _formStateDictionaryManager.GetValues(operationParams, true);

            // Update operations and "Validation" both get the XPaths that differ between the
            // edited and the original document.
            if (operationName.IsUpdateOperation() || string.Equals(operationName, "Validation"))
            {
                // If either document is missing, no ChangedDataXPaths key is added, and the
                // operation must handle its absence.
                if (loadedData_.Doc != null && originalLoadedData_.Doc != null)
                {
                    // The comparer returns a change type and an element for each XPath. Only the
                    // change type is passed on, keyed by the same XPath.
                    Dictionary<string, (XmlElementChangeType, XElement)> comparedElements = XElementComparerFactory.CreateComparerForUpdate().CompareXml(loadedData_.Doc.Root, originalLoadedData_.Doc.Root);
                    Dictionary<string, XmlElementChangeType> changedDataXPaths = new Dictionary<string, XmlElementChangeType>();
                    foreach (KeyValuePair<string, (XmlElementChangeType, XElement)> comparedElement in comparedElements)
                        changedDataXPaths.Add(comparedElement.Key, comparedElement.Value.Item1);

                    operationParams.Add("ChangedDataXPaths", changedDataXPaths);
                }
            }

            if (string.Equals(operationName, "ShowXMLUIMetadataForm"))
                operationParams.Add("UIMetadataXML", xUIMetadata);

            operationParams.Add("NeedsBusyIndicator", needsBusyIndicator);

            // Update operations also receive the original document, alongside the change map built
            // above.
            if (operationName.IsUpdateOperation())
                operationParams.Add("OriginalLoadedData", originalLoadedData_.Doc);

            return operationParams;
        }
        #endregion

        #region IsCustomClose
        /// <summary>
        /// True when the data layer offers a CustomClose operation for the loaded data's root
        /// XPath.
        /// </summary>
        internal bool IsCustomClose => IsDataOperationAvailable(loadedDataXPath, OperationNames.CustomClose);
        /// <summary>
        /// Returns true only when CustomClose returns non-null ResultData and the follow-up step
        /// does not fail. It returns false on null ResultData, an error or false result from the
        /// follow-up, or any exception, which goes to HandleException first.
        /// </summary>
        internal bool ExecuteCustomClose(Dictionary<string, object> operationParams)
        {
            try
            {
                // The incoming dictionary is passed to GetOperationParams and replaced by its
                // result, so the follow-up operation below reuses the same parameters.
                operationParams = GetOperationParams(OperationNames.CustomClose, operationParams);
                OperationResult result = ExecuteOperation(new ExecuteOperationArgs(loadedDataXPath, OperationNames.CustomClose, loadedData, operationParams));
                if (result.ResultData != null)
                {
                    // Jeśli wynikiem "CustomClose" jest dostępna operacja, to wykonaj tę operację
                    ExecuteOperationArgs args = new ExecuteOperationArgs(loadedDataXPath, result.ResultData.ToString(), loadedData, operationParams);
                    // ResultData is read through ToString as an operation name. An unavailable
                    // name is not an error: it falls back to Undo through ExecuteCancel.
                    if (IsDataOperationAvailable(loadedDataXPath, args.OperationName)) 
                    {
                        OperationResult subResult = ExecuteOperation(args);
                        if (subResult.IsError) return false;
                        // Only an explicit false counts as failure. A null or non-bool ResultData
                        // from the follow-up counts as success.
                        if (subResult.ResultData is bool isSuccess && !isSuccess)
                            return false;
                    }
                    else
                    {
                        args.OperationName = OperationNames.Undo;
                        ExecuteCancel(args);
                    }

                    // Reached after either branch, so a successful custom close always leaves edit
                    // mode, which also ends the link unless ClosingFrameLock is set.
                    SetUIEditMode(bEditMode: false);

                    return true;
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return false;
        }
        #endregion

        #region UI

        #region IsEditMode
        /// <summary>
        /// Edit mode is stored on RootItem, not here. Without a root item the getter returns false,
        /// and the setter neither stores the value nor raises PropertyChanged.
        /// </summary>
        public bool IsEditMode
        {
            get => RootItem?.IsEditMode ?? false;
            protected set
            {
                if (RootItem != null)
                {
                    RootItem.IsEditMode = value;
                    OnPropertyChanged(nameof(IsEditMode));
                }
            }
        }

        protected void SetUIEditMode(bool bEditMode)
        {
            using (new PerformanceMeterMAScope(nameof(SetUIEditMode), new string[] { bEditMode.ToString(), loadedDataXPath }))
            {
                // Leaving edit mode ends the client link, except while the frame is being closed
                // under ClosingFrameLock.
                if (bEditMode == false && !ClosingFrameLock)
                    Client_EndLink();

                IsEditMode = bEditMode;

                // Every mode switch pushes the edit, new-record and link flags to the condition
                // managers and resets the modified flag to false, whether the form enters or
                // leaves edit mode.
                calculatingConditionsManagers.SetEditStatus(bEditMode);
                calculatingConditionsManagers.SetNewStatus(IsNewData());
                calculatingConditionsManagers.SetModified(false);
                calculatingConditionsManagers.SetLinkStatus(ServerLink != null);

                UpdateHeaderAndHelpTopic();
            }
        }
        #endregion

        #region ExecuteOnLoad
        /// <summary>
        /// Runs the Edit operation when the form loads. Returns false on an error or when the
        /// result asks to break the operation sequence, and true otherwise.
        /// </summary>
        private bool ExecuteEditOnLoad()
        {
            Dictionary<string, object> operationParams = GetOperationParams(OperationNames.Edit);
            ExecuteOperationArgs args = new ExecuteOperationArgs(loadedDataXPath, OperationNames.Edit, GetData4Operation(OperationNames.Edit), operationParams);
            OperationResult result = ExecuteOperation(args);
            if (result.IsError)
            {
                // Uwaga: wyniki operacji wykonywanej przy pierwszym załadowaniu wyświetlamy po zdążeniu wyświetlenia okna
                // (aby uniknąć problemów z pozycją okna dialogowego)
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() => HandleOperationResult(result)));
                // Returns without waiting for the queued error display, so the caller continues as
                // if the Edit step was not run.
                return false;
            }
            if (result.BreakOperationsSequence)
                return false;

            // ---------------------------------------------
            // Sprawdź zmiany wykonane za pomoca operacji Edit i odśwież Stored Data i UI Items
            Dictionary<string, object> changedDataXPaths = GetComparedData(loadedData_.Doc, storedData_.Doc);
            // Compares the document after Edit with the stored copy. Only a non-empty difference
            // clears the stored data and refreshes the affected UI items.
            if (changedDataXPaths != null && changedDataXPaths.Any())
            {
                // Clear Stored Data
                storedData_.Clear();

                // Odśwież UIItems powiązane z modyfikowanymi elementami danych
                UpdateUIItemsWithChangedData(changedDataXPaths, false);
            }

            // Errors already returned above, so this line always yields true.
            return !result.IsError;
        }
        #endregion

        #region NavigationStatuses
        /// <summary>
        /// Recomputes only the new-record flag, for callers that change the record id without
        /// switching edit mode.
        /// </summary>
        protected void RefreshNewStatus()
        {
            calculatingConditionsManagers.SetNewStatus(IsNewData());
        }

        /// <summary>
        /// Ustawia stan pozycji na liście wierszy w kartotece UI
        /// </summary>
        private void UpdateCardIndexPosition()
        {
            // Id 0 is treated as no record, which leaves the position at None without asking the
            // navigation server.
            int currentId = GetRecordId();

            CardIndexPosition cardIndexPosition = CardIndexPosition.None;
            if (currentId != 0 && listNavigationServer != null)
                cardIndexPosition = listNavigationServer.CurrentPositionType(currentId);

            calculatingConditionsManagers.SetNavigationStatus(ListNavigationServer != null);
            calculatingConditionsManagers.SetNavigationPosition(cardIndexPosition);
        }
        /// <summary>
        /// Does nothing without a navigation server. Otherwise the server turns the current id and
        /// the move direction into a new id, and that record is reloaded.
        /// </summary>
        private void MoveCardIndexPosition(ListViewMove listViewMove)
        {
            if (ListNavigationServer != null)
            {
                int currentId = GetRecordId();

                currentId = ListNavigationServer.ChangePosition(currentId, listViewMove, this);

                MoveCardIndexPositionCompleted(currentId);
            }
        }
        public void MoveCardIndexPositionCompleted(int id)
        {
            // The reload task is not awaited, so this method returns before the new record is
            // loaded and applied.
            ReloadDataAsync(id).ConfigureAwait(false);
        }
        #endregion

        #region Load and Update UIItems
        #region LoadUIItemsAsync

        /// <summary>
        /// Returns without doing anything when the view model is disposed, a load is already
        /// running, or id is 0. This makes overlapping reload requests no-ops rather than queued
        /// work.
        /// </summary>
        public async Task ReloadDataAsync(int id, bool focus = true)
        {
            using (new PerformanceMeterMAScope(nameof(ReloadDataAsync), new string[] { loadedDataXPath }))
            {
                if (IsDisposed)
                    return;
                if (LoadingData)
                    return;
                if (id != 0)
                {
                    try
                    {
                        // StickyFocusMode suppresses every FocusItem call while the new data is
                        // applied, so a background reload does not move the user's focus. The
                        // finally block clears it again.
                        if (focus == false)
                            StickyFocusMode = true;

                        // Notify that Loading has been started
                        LoadingData = true;
                        PublishReloadingData(start: true);

                        (object data, Dictionary<string, object> operationParams) result;

                        // Data is loaded on the calling thread, and only ApplyNewData is scheduled
                        // on uiTaskScheduler, which is awaited so the finally block runs after the
                        // data is applied.
                        result = LoadDataInt(loadedDataXPath, id);
                        await Task.Factory.StartNew(() => ApplyNewData(result.data, OperationNames.Read, result.operationParams, true, reloading: false), CancellationToken.None, TaskCreationOptions.None, uiTaskScheduler);
                    }
                    finally
                    {
                        // Clears LoadingData even when loading or applying throws, so a failed
                        // reload does not block later reloads.
                        PublishReloadingData(start: false);

                        if (focus)
                            FocusItem();
                        else
                            StickyFocusMode = false;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Breadth-first search from RootItem over complex items. A grid is returned as soon as it
        /// is dequeued. Otherwise the first visible, non-label, non-complex child is taken, and if
        /// there is none the children are queued for the next level. Returns null when nothing
        /// matches.
        /// </summary>
        private UIItem FindFirstFocusableItem()
        {
            ComplexUITrace trace = new ComplexUITrace();
            trace.Enqueue(RootItem);
            while (trace.Count > 0)
            {
                ComplexUIItem complexUIItem = trace.Dequeue();
                if (complexUIItem is GridUIItem gridUIItem)
                    return gridUIItem;

                UIItem target = complexUIItem.AllItems.FirstOrDefault(x => 
                    x.IsVisible &&
                    !x.UIMetadata.IsLabel &&
                    !(x is ComplexUIItem));

                if (target != null)
                {
                    return target;
                }
                else
                {
                    trace.Enqueue(complexUIItem.AllItems);
                }
            }
            return null;
        }
        /// <summary>
        /// Ignored while the control is created for or held in the cache, while StickyFocusMode is
        /// on, or before UI metadata is loaded. Focus then goes to the given path, the metadata's
        /// IsFocused element, or the first visible item, in that order.
        /// </summary>
        public void FocusItem(XPath xPath = null)
        {
            if (CreatedForCache || isControlInCache)
                return;

            if (StickyFocusMode || xUIMetadata == null) return;

            // Wyznacz domyślny element do zaznaczenia
            if (XPath.IsNullOrEmpty(xPath))
            {
                // Odczytaj element z XML UI Metadata, który jest ustawiony "do zaznaczenia jako pierwszy"
                XElement firstFocusedElement = xUIMetadata.Descendants().Where(x => x.Attribute("IsFocused")?.Value?.Equals("true") ?? false).FirstOrDefault();
                // With no element marked IsFocused the path is null, and the fallback search below
                // is used.
                xPath = new XPath(firstFocusedElement != null ? firstFocusedElement.GetXPath() : null, XPathType.Kind);
            }
            else
            {
                // An explicit target clears every IsFocused="true" flag in the UI metadata, so a
                // later call without a path does not return to the old default.
                xUIMetadata.Descendants()
                    .Where(x => x.Attribute("IsFocused")?.Value?.Equals("true") ?? false)
                    .ToList().ForEach(x => { x.SetAttributeValue("IsFocused", false); });
            }

            if (XPath.IsNullOrEmpty(xPath))
            {
                // Prefers the first visible non-complex item and falls back to any visible item,
                // so a form of containers only still receives focus.
                FocusItem(() =>
                {
                    var item = RootItem?.FindItemByPredicate(it => it.IsVisible && !(it is ComplexUIItem), false);
                    if (item == null)
                        item = RootItem?.FindItemByPredicate(it => it.IsVisible, false);
                    return item;
                }
                   );
                return;
            }

            // A Kind path is matched against each item's XPathUI, and an XPath path is resolved
            // through FindItemByXPath. Any other type sets no focus.
            if (xPath?.Type == XPathType.Kind)
            {
                FocusItem(() => RootItem?.FindItemByPredicate(it => xPath.Path.Equals(it.XPathUI), true));
            } else if (xPath?.Type == XPathType.XPath)
                FocusItem(() => RootItem?.FindItemByXPath(xPath.Path));
        }
        /// <summary>
        /// The target is looked up only when the queued action runs, at Background priority, so
        /// items created after this call can still be found. Disposal and an empty item list are
        /// checked again at that time.
        /// </summary>
        private void FocusItem(Func<UIItem> getItemToFocusFunc)
        {
            if (StickyFocusMode) return;

            // Ustaw focus podczas najniższego priorytetu
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                if (!IsDisposed)
                {
                    if (UIItems?.Count > 0)
                    {
                        ComplexUIItem rootItem = RootItem;

                        UIItem target = getItemToFocusFunc();
                        if (target != null)
                        {
                            // Focus is cleared across the tree and set on the target only when the
                            // target is not already focused.
                            if (!target.IsFocused)
                            {
                                rootItem.ClearFocus();
                                target.IsFocused = true; // ustaw twardy focus, a nie focus w wierszu.
                            }
                            if (target is GridUIItem gridUIItem)
                            {
                                // Grids always get row 0 as the current row and an attempt to
                                // start cell editing, even when they were already focused.
                                gridUIItem.SetCurrentItem(0, true);
                                gridUIItem.FireTryEditGridCell(null, false);
                            }
                        }
                    }
                }
            }));
        }
        /// <summary>
        /// Only the end signal touches LoadingData. The caller sets LoadingData to true itself
        /// before publishing the start.
        /// </summary>
        protected void PublishReloadingData(bool start)
        {
            if (!start)
                LoadingData = false;

            SignalManager?.Publish(new ReloadingData(start));
        }
        /// <summary>
        /// A temporary parent carries the SignalManager into the new item tree during construction.
        /// Afterwards RootItem, when present, has its Parent cleared so it does not keep that
        /// temporary parent.
        /// </summary>
        protected void AddUIItem(DataMetadataExt metadata, object data, bool isEditMode)
        {
            UIItem temporaryParent = new UIItem(null, null, null)
            {
                SignalManager = SignalManager
            };

            // The root UI metadata must resolve from XPathUI, otherwise an ArgumentException is
            // thrown before anything is added to UIItems.
            UIMetadata rootMetadata = !string.IsNullOrEmpty(metadata.XPathUI) ? GetUIMetadata(metadata.XPathUI) : null;
            if (rootMetadata == null)
                throw new ArgumentException($"CreateUIItem: Nie przekazano metadanych UI", nameof(metadata));

            // The context passes the data, the UI metadata, the OnUIItemChanged handler and the
            // edit flag down the whole recursive creation pass.
            ItemCreatingContext context = new ItemCreatingContext(data, uiMetadata_, OnUIItemChanged, isEditMode);

            UIItems.Add(CreateUIItem(metadata, rootMetadata, temporaryParent, context));
            if (RootItem != null)
            {
                RootItem.Parent = null;
            }
        }
        /// <summary>
        /// Creates one item and, through the container helpers, its subtree. Throws when metadata
        /// is null, when a simple node lacks data metadata or an XPath, or when the node name maps
        /// to no item.
        /// </summary>
        private UIItem CreateUIItem(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent, ItemCreatingContext context)
        {
            if (metadata == null)
                throw new ArgumentException($"CreateUIItem: Nie przekazano metadanych", nameof(metadata));


            object objValue = null;
            // The parse result is ignored. An unknown name leaves nodeNameEnum at the enum's
            // default value, and creation continues with that value.
            Enum.TryParse(uiMetadata.NodeName, out UIMetadataNodes nodeNameEnum);
            if (nodeNameEnum.IsSimple())
            {
                if (!metadata.HasDataMetadata)
                    throw new ArgumentException($"CreateUIItem: Brak powiązanych metadanych", nameof(metadata));
                if (string.IsNullOrEmpty(metadata.XPath))
                    throw new ArgumentException($"CreateUIItem: Brak wartości XPath", nameof(XPath));

                // An absolute DataXPath in the UI metadata overrides the data metadata's XPath and
                // is written back into metadata.XPath, so the read below and later uses of this
                // metadata use the UI path.
                if (!string.IsNullOrEmpty(uiMetadata?.DataXPath) && uiMetadata.DataXPath.StartsWith(XPathExtensions.Root) && metadata.XPath != uiMetadata.DataXPath)
                {
                    metadata.XPath = uiMetadata.DataXPath;
                }

                // The target type is made nullable when the metadata allows null, so a missing
                // value can come back as null rather than a default.
                objValue = dataToValuesService.GetValueByXPath(context.data, metadata.XPath, metadata.Type.MakeNullable(metadata.IsNullable));
            }

            UIItem uiItem = null;

            //  Sprawdź czy to jest StandardDropDownListEditor czy ServerModeDropDownListEditor
            if (nodeNameEnum.IsStandardDropDownList())
            {
                // Drop-down and dataless nodes are built by dedicated helpers and never reach the
                // switch below.
                uiItem = CreateStandardDropDownListUIItem(nodeNameEnum, metadata, parent, uiMetadata, objValue);
            }
            else if (nodeNameEnum.IsServerModeDropDownList())
            {
                uiItem = CreateServerModeDropDownListUIItem(nodeNameEnum, metadata, parent, uiMetadata, objValue);
            }
            else if (nodeNameEnum.IsDataless())
            {
                uiItem = CreateDatalessUIItem(nodeNameEnum, metadata, parent, uiMetadata);
            }
            else
            {
                //  Stwórz odpowiadający UIItem
                switch (nodeNameEnum)
                {
                    //  Label
                    case UIMetadataNodes.Label:
                        // Each case passes the value read above in the type the item expects, so
                        // the data value must already be that exact type (see CastTo).
                        uiItem = new LabelWithObject(objValue, metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.TextBlock:
                    case UIMetadataNodes.TextBox:
                        uiItem = new LabelWithTextValueItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.MemoMilti:
                    case UIMetadataNodes.MemoMiltiStandard:
                        uiItem = new LabelWithMultiLineTextValueItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.MemoMiltiInPopup:
                        uiItem = new LabelWithMultiLineTextValueInPopupItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.MemoMiltiWithPopup:
                        uiItem = new LabelWithMultiLineTextValueWithPopupItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.MemoRich:
                        uiItem = new RichEditValueItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.Hyperlink:
                    case UIMetadataNodes.HyperlinkButton:
                        uiItem = new LabelWithHyperlinkValueItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.NumericUpDownShort:
                    case UIMetadataNodes.TextBlockShort:
                        uiItem = new LabelWithShortValueItem(CastTo<short?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.NumericUpDownInt:
                    case UIMetadataNodes.TextBlockInt:
                        uiItem = new LabelWithIntValueItem(CastTo<int?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.NumericUpDownLong:
                    case UIMetadataNodes.TextBlockLong:
                        uiItem = new LabelWithLongValueItem(CastTo<long?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.NumericUpDownDouble:
                    case UIMetadataNodes.TextBlockDouble:
                        uiItem = new LabelWithDoubleValueItem(CastTo<double?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.NumericUpDownDecimal:
                    case UIMetadataNodes.TextBlockDecimal:
                        uiItem = new LabelWithDecimalValueItem(CastTo<decimal?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.DateEdit:
                    case UIMetadataNodes.TextBlockDateTime:
                        uiItem = new LabelWithDateTimeValueItem(CastTo<DateTime?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.Toggle:
                        // Toggle takes a non-nullable bool, so a null value becomes false, while
                        // CheckBox keeps null as an indeterminate state.
                        uiItem = new ToggleItem(CastTo<bool>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.CheckBox:
                    case UIMetadataNodes.NullableCheckBoox:
                        uiItem = new CheckBoxItem(CastTo<bool?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.RadioButton:
                        uiItem = new RadioButtonItem(CastTo<int?>(objValue), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.DevExpressXpfEditorsComboBoxEditItem:
                        // The value provider ignores both of its arguments and always returns the
                        // metadata's PossibleValues.
                        uiItem = new LabelWithStringValueAndComboBoxEdit(CastTo<string>(objValue), metadata, uiMetadata, parent, (data, loadPossibleValues) =>
                        {
                            return metadata?.PossibleValues;
                        });
                        break;
                    case UIMetadataNodes.Icon:
                    case UIMetadataNodes.ImageButton:
                        uiItem = new IconItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    // InformationIcon creates no item here, so this case reaches the exception
                    // below.
                    case UIMetadataNodes.InformationIcon:
                        break;
                    case UIMetadataNodes.CodeMemo:
                        uiItem = new LabelWithCodeTextValueItem(objValue?.ToString(), metadata, uiMetadata, parent);
                        break;
                    case UIMetadataNodes.CodeMemoIntellisense:
                        // The intellisense editor receives the customization service and whether
                        // the UI metadata asks for the formatted-text code editor.
                        uiItem = new LabelWithCodeIntellisenseTextValueItem(objValue?.ToString(), metadata, uiMetadata, parent, this.customizeIntellisenseService, uiMetadata?.CodeEditor == CodeEditorType.FormattedText);
                        break;
                    case UIMetadataNodes.ExpandPanel:
                    case UIMetadataNodes.Expander:
                        // Container nodes pass the shared context down, so their children are
                        // created recursively with the same data and handler.
                        uiItem = CreateComplexUIItem(metadata, parent, uiMetadata, context);
                        break;
                    case UIMetadataNodes.TabPanel:
                        uiItem = CreateTabUIItem(metadata, parent, uiMetadata, context);
                        break;
                    case UIMetadataNodes.Form:
                    case UIMetadataNodes.Row:
                    case UIMetadataNodes.TabPage:
                        uiItem = CreateComplexUIItem(metadata, parent, uiMetadata, context);
                        break;
                    case UIMetadataNodes.GridControl:
                        uiItem = CreateGridUIItem(metadata, parent, uiMetadata, context);
                        break;
                    case UIMetadataNodes.TreeGridControl:
                        uiItem = CreateTreeGridUIItem(metadata, parent, uiMetadata, context);
                        break;
                    case UIMetadataNodes.DataControl:
                        uiItem = CreateComplexUIItem(metadata, parent, uiMetadata, context);
                        break;
                    case UIMetadataNodes.Narrator:
                        uiItem = CreateExpanderUIItem(metadata, parent, uiMetadata, context);
                        break;
                }
            }
            // Any node type that produced no item stops creation of the whole tree, with the UI
            // path in the message.
            if (uiItem == null)
                throw new Exception($"Błąd tworzenia elementu wizualnego dla elementu danych '{metadata.XPathUI}'.");

            #region Rejestracja eventów
            if (context.propertyChangedEventHandler != null)
                uiItem.PropertyChanged += context.propertyChangedEventHandler;
            #endregion
            #region CommandContainers
            // Only child fields whose UI node is a command container are handled here; each
            // becomes a container attached to this item.
            foreach (DataMetadataExt childMetadata in metadata.Fields)
            {
                UIMetadata childUIMetadata = GetUIMetadata(childMetadata.XPathUI, context);
                if (childUIMetadata != null && Enum.TryParse(childUIMetadata.NodeName, out UIMetadataNodes childNodeName))
                {
                    if (childNodeName.IsCommandContainer())
                    {
                        CommandContainerBase childContainer = CreateCommandContainer(childNodeName, childMetadata, uiItem, childUIMetadata, context);
                        if (childContainer != null)
                            uiItem.CommandContainers.Add(childContainer);
                    }
                }
            }


            #endregion


            #region Modifiers

            // The |= keeps a true value already set on the item, even if this registration returns
            // false.
            uiItem.HasRegisteredModifiers |= AttributeModificationManager.RegisterModifier(uiItem);
            if (uiItem.HasRegisteredModifiers)
                uiItem.RelatedAttributeModificationSubscriber = this;

            #region ExpressionManager
            // Expressions are registered only for simple, data-bound nodes, not for containers or
            // dataless items.
            if (nodeNameEnum.IsSimple())
            {
                ExpressionsManager.RegisterExpression(uiItem, this);
            }


            #endregion
            #endregion

            return uiItem;
        }
        /// <summary>
        /// Null becomes default(T): null for nullable types, false for bool. Any other value is
        /// unboxed directly, so a boxed int passed as long? throws InvalidCastException.
        /// </summary>
        private T CastTo<T>(object obj)
        {
            if (obj == null) return default(T);
            return (T)obj;
        }
        /// <summary>
        /// Builds the items for a template: initial data from the template's data metadata, UI
        /// metadata from a New operation, then a single item created in edit mode. Returns null
        /// when no UI metadata comes back or when any step throws.
        /// </summary>
        private IEnumerable<UIItem> CreateSubUIItems(UIItem parent, string templateName, PropertyChangedEventHandler propertyChangedEventHandler)
        {
            try
            {
                DataMetadata dataMetadata = dataMetadataObjectCreator.GetDataMetadata(templateName);
                XDocument data = xmlCreationService.GetInitialData(dataMetadata);

                ExecuteUIOperationArgs uiArgs = new ExecuteUIOperationArgs(templateName, OperationNames.New, inputData: data);
                // The UI metadata service is chosen by the parent's XPath. A missing service or a
                // missing response ends in null through the null-conditional chain.
                string uiMetadataXml = GetUIMetadataService(parent?.XPath)
                    ?.GetUIMetadata(uiArgs)?.UIMetadata;

                if (uiMetadataXml == null) return null;

                ItemCreatingContext context = new ItemCreatingContext(data, new XData(uiMetadataXml), propertyChangedEventHandler, true);

                // The template's data metadata is merged with the fetched UI metadata before its
                // root UI metadata is looked up.
                DataMetadataExt metadata = mergeMetadataService.UpdateDataByUIMetadata(context.xUIData.Doc, dataMetadata);
                UIMetadata rootMetadata = GetUIMetadata(metadata.XPathUI, context);
                UIItem uiItem = CreateUIItem(metadata, rootMetadata, parent, context);
                return new List<UIItem>() { uiItem };
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #endregion
    }
}
