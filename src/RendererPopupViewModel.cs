/*
 * View model for a modal popup form that shows one data object together with a row of standard
 * dialog buttons. LoadContentAsync picks a Read or New operation, then hands LoadContent three
 * loader delegates for the data metadata, the data and the UI metadata. LoadContent builds
 * popupDataOperationsService, adds any missing buttons and context-menu entries to the UI
 * metadata, and builds the UI items in a task on uiTaskScheduler. Each button runs an operation
 * (Update, Undo or Close) through the merged service. The default handler calls the caller's
 * closeAction with the button's MessageResult and the current data XML.
 */
using Prism.Events;

using Sage.PL.App.Interfaces;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Interfaces;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Tools;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public class RendererPopupViewModel : RendererControlViewModel
    {
        /// <summary>
        /// Returning true here makes the base class use local validation for this popup.
        /// </summary>
        protected override bool UseLocalValidation { get { return true; } }
        /// <summary>
        /// Kept apart from uiMetadataService because GetUIMetadataService and the UI-metadata
        /// loader in LoadContentAsync call the main service directly.
        /// </summary>
        private readonly IMainUIMetadataService mainUIMetadataService;
        public string HeaderInfo { get; }
        /// <summary>
        /// The caller's operations service, set by LoadContentAsync. It is merged with the button
        /// delegates in PreapereDataOperationService and is read in AddButtonsToUIMetadata for
        /// display names and key gestures.
        /// </summary>
        private IDataOperationsService dataOperationsService;
        private IUIMetadataService uiMetadataService;
        /// <summary>
        /// The merged service built by LoadContent. Every GetDataOperationsService call returns it,
        /// so operation lookups are only valid once LoadContent has run.
        /// </summary>
        private IDataOperationsService popupDataOperationsService;
        /// <summary>
        /// The dialog kind chosen in LoadContent. ExecuteUpdate and ExecuteCancel use it to map the
        /// two generic commands onto Close, Update or Undo.
        /// </summary>
        private PossibleResults PossibleButtons { get; set; }

        public RendererPopupViewModel(IDataMetadataObjectCreator dataMetadataObjectCreator, IXmlCreationService xmlCreationService, CalculatingConditionsManagers calculatingConditionsManagers, IMainUIMetadataService uiMetadataService, IMainDataOperationsService dataOperationsService, IDataMetadataService dataMetadataService, IDataToValuesService dataToValuesService,
            IDataNotificationsService dataNotificationsService, IMergeMetadataService mergeMetadataService, ICustomFieldsService customFieldsService, IOperationsPermissionsService permissionsService, IWorkParametersService workParametersService, ICustomizeIntellisenseService customizeIntellisenseService,
            IEventAggregator eventAggregator, IApplicationInfo applicationInfo, IServiceFactory serviceFactory, IEnumValueProvider enumValueProvider, ITraceLogger traceLogger, ISearchColumnFilter searchColumnFilterService)
            : base(dataMetadataObjectCreator, xmlCreationService, calculatingConditionsManagers, uiMetadataService, dataOperationsService,
                  dataNotificationsService, dataToValuesService, mergeMetadataService, customFieldsService, dataMetadataService, permissionsService, workParametersService, customizeIntellisenseService, eventAggregator, applicationInfo, serviceFactory, enumValueProvider, traceLogger, searchColumnFilterService)
        {
            this.mainUIMetadataService = uiMetadataService;
            // Registers Ctrl+F4 and Ctrl+F1 as special key gestures for this view model.
            SpecialKeyGestures = new List<KeyGesture>()
            {
                new KeyGesture(Key.F4, ModifierKeys.Control),
                new KeyGesture(Key.F1, ModifierKeys.Control)
            };
        }

        /// <summary>
        /// If the first XPath element differs from that of the loaded popup data, the path is
        /// treated as outside the popup and goes to the main UI metadata service. Otherwise the
        /// popup's own service passed to LoadContentAsync answers.
        /// </summary>
        protected override IUIMetadataService GetUIMetadataService(string dataXPath)
        {
            if (!string.Equals(loadedDataXPath.GetFirstElement(), dataXPath.GetFirstElement()))
            {
                return mainUIMetadataService;
            } 
            return uiMetadataService;
        }

        /// <summary>
        /// The XPath is ignored because the merged service itself routes each request, using
        /// IsPopupDataXPath.
        /// </summary>
        protected override IDataOperationsService GetDataOperationsService(string dataXPath)
        {
            return popupDataOperationsService;
        }

        /// <summary>
        /// A path belongs to the popup when it equals the loaded root XPath, or when
        /// dataToValuesService finds a value for it inside loadedData. MergedDataOperationsService
        /// uses this delegate when it routes calls.
        /// </summary>
        private bool IsPopupDataXPath(string dataXPath)
        {
            return string.Equals(loadedDataXPath, dataXPath)
                   || dataToValuesService.HasValueByXPath(loadedData, dataXPath);
        }


        /// <summary>
        /// Available means the merged popup service returns a non-null operation for the path and
        /// name. Calling this before LoadContent has built that service is not supported.
        /// </summary>
        public override bool IsDataOperationAvailable(string dataXPath, string operationName)
        {
            return GetDataOperationsService(dataXPath).GetOperation(dataXPath, operationName) != null;
        }

        protected override OperationResult ExecuteOperation(ExecuteOperationArgs args)
        {
            // The base class runs the operation first. The extra handling below only applies after
            // that result is known.
            var res = base.ExecuteOperation(args);

            // Only a failed Update on popup data that carries the IsUnderClosing parameter
            // qualifies. If any one condition is false, the result is returned unchanged.
            if (string.Equals(args.OperationName, "Update") &&  IsPopupDataXPath(args.DataXPath) &&
                res.Messages.HighestSeverity != MessageSeverity.OK &&
                args.OperationParams.ContainsKey("IsUnderClosing"))
            {
                // Reapplies the failed Update's validation messages to the root item while the
                // popup is closing. The out value is discarded.
                HandleValidationResults(RootItem, GetDataOperation(args.DataXPath, args.OperationName), res, null,
                    out _);
            }

            return res;
        }

        private void SetEditMode()
        {
            // Uses the UI metadata for the root item's UI XPath. If the root item or its XPathUI
            // is missing, edit mode is left as it was.
            var uiMetadata = !string.IsNullOrEmpty(RootItem?.XPathUI)
                    ? GetUIMetadata(RootItem.XPathUI, null)
                    : null;

            if (uiMetadata != null)
            {
                // A read-only UI metadata gives view mode, and anything else gives edit mode. The
                // same flag is then pushed down to the UI items.
                IsEditMode = !uiMetadata.IsReadOnly;
                SetUIEditMode(IsEditMode);
            }
        }

        /// <summary>
        /// The order matters. loadedDataXPath must be set before the operations service is built,
        /// because button operations are registered under it. It must also be set before the data
        /// and UI loaders run, because LoadContentAsync's delegates read loadedDataXPath and
        /// loadedData.
        /// </summary>
        protected void LoadContent(Func<string> dataMetadataFunc, Func<object> loadDataFunc,
            Func<string> loadUIMetadataFunc, Dictionary<string, object> valuesDict, PossibleResults possibleButtons,
            Action<MessageResult, string> closeAction)
        {
            try
            {
                ClearData();

                LoadingData = true;
                // Signals that reloading has started. It is switched off again at the end of the
                // build task or in its fault continuation.
                PublishReloadingData(true);

                if (valuesDict != null)
                {
                    StoreValues(valuesDict, true);
                }

                this.PossibleButtons = possibleButtons;

                loadedDataMetadata =
                    dataMetadataObjectCreator.GetDataMetadataFromXml(dataMetadataFunc.Invoke());
                loadedDataXPath = loadedDataMetadata?.XPath;
                // Buttons are registered against the XPath just read from the data metadata. A
                // null XPath therefore registers them under null.
                popupDataOperationsService = PreapereDataOperationService(possibleButtons, closeAction);

                loadedData_.Assign(loadDataFunc.Invoke());
                uiMetadata_.Assign(loadUIMetadataFunc.Invoke());

                // Permission loading starts now and runs alongside the rest of the setup. The
                // build task waits for it just before leaving its update scope.
                var permissionsTask = LoadPermissionsAsync(loadedDataMetadata, uiMetadata_.Str);

                // Must run after uiMetadata_ is assigned and popupDataOperationsService exists,
                // because it edits xUIMetadata and queries that service for context-menu
                // operations.
                AddDefaultOperationsToUIMetadata(possibleButtons);

                var metadataEx = mergeMetadataService.UpdateDataByUIMetadata(xUIMetadata, loadedDataMetadata);

                // All item building runs in a task on uiTaskScheduler, so LoadContent returns
                // before the form is populated. The catch below only sees failures from the
                // synchronous part; a fault inside this task is handled by its continuation.
                Task t = new Task(() =>
                    {
                        // Partial and recursive updates are allowed inside this scope.
                        using (new UpdateManagerScope(calculatingConditionsManagers,
                            allowPartialUpdates: true, allowRecursiveCalls: true))
                        {
                            AddUIItem(metadataEx, loadedData, false);
                            UpdateUIItemsWithUIMetadata();
                            PrepareUIItemsAfterCreate();
                            SetSettingsKey();
                            LoadDataInUIItems();
                            PrepareUIItemsAfterDataLoad();
                            RestoreUserSettings();
                            // Edit mode is set before the form command items and the AfterLoad
                            // operation. It is set again after the scope closes, so any change
                            // made in between gets re-applied from the UI metadata.
                            SetEditMode();
                            AddFormCommandItems(UIItems);
                            // AfterLoad is optional. It runs only if the merged service (the
                            // caller's service for popup paths) defines it for the root XPath.
                            if (IsDataOperationAvailable(loadedDataXPath, "AfterLoad"))
                            {
                                ExecuteOperation(RootItem, "AfterLoad");
                            }
                            DoFinalizeLoadingContent();
                            permissionsTask.Wait();
                        }

                        SetEditMode();
                        PublishReloadingData(false);

                    }
                );
                // Runs on uiTaskScheduler only when the build task faults. It ends the reloading
                // state, clears the view model and reports the exception.
                t.ContinueWith(faulted =>
                    {
                        PublishReloadingData(false);
                        ClearAll();
                        HandleException(faulted.Exception, false);
                    },
                    CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, uiTaskScheduler);
                t.Start(uiTaskScheduler);
                
                // Raised synchronously, before the build task has necessarily finished.
                OnPropertyChanged(nameof(HelpTopic));
            }
            catch (Exception e)
            {
                // Only failures in the synchronous setup reach here, such as the metadata, data or
                // UI loaders throwing.
                LoadingData = false;
                ClearAll();
                HandleException(e, false);
            }
        }

        private string GetDefaultDataOperation(int? objectId)
        {
            // A null or zero objectId gives "New", and any other value gives "Read". For example,
            // 0 gives New and 42 gives Read.
            return objectId != null && objectId != 0
                    ? "Read" 
                    : "New";
        }

        public Task LoadContentAsync(string dataMetadata, string uiMetadata, string initialData,
            int? objectId, IDataOperationsService dataOperationsService, IUIMetadataService uiMetadataService,
            Dictionary<string, object> valuesDict, PossibleResults possibleButtons, bool disableUIMetadataCache,
            bool isExternalPrimaryMetadataStructureSource, Action<MessageResult, string> closeAction)
        {
            // The cursor is hidden here because the work below runs on a thread-pool task.
            AsyncWaitCursor.Hide();
            var load = Task.Run(() =>
            {
                var dataOperationName = GetDefaultDataOperation(objectId);
                // Both services are stored before LoadContent runs. PreapereDataOperationService
                // and GetUIMetadataService read these fields.
                this.dataOperationsService = dataOperationsService;
                this.uiMetadataService = uiMetadataService;

                LoadContent(
                    () => dataMetadataService.GetDataMetadataXDoc(()=> dataMetadata)?.ToString(),
                    () =>
                    {
                        object initialDataPopup = null;
                        // An empty or null initialData string leaves initialDataPopup null.
                        if (!string.IsNullOrEmpty(initialData))
                        {
                            initialDataPopup = XDocument.Parse(initialData);
                        }
                        if (initialDataPopup != null)
                        {
                            // If the caller's service has no Read/New operation for the root XPath
                            // (or there is no service), the parsed initial data is used as-is and
                            // LoadData is skipped.
                            if (dataOperationsService?.GetOperation(loadedDataXPath, dataOperationName) == null)
                            {
                                return initialDataPopup;
                            }
                        }

                        // LoadData is called with the DontValidate flag. If it returns null, the
                        // parsed initial data is used; if that is also null, initial data
                        // generated from the data metadata XML is used.
                        return LoadData(loadedDataXPath, objectId, new Dictionary<string, object>{{"DontValidate",null}})
                               ?? initialDataPopup
                               ?? xmlCreationService.GetInitialDataFromXml(dataMetadata);
                    },
                    () =>
                    {
                        // First pass: the main UI metadata service gets the caller's raw UI
                        // metadata XML as a parameter.
                        var uiOpArgs = new ExecuteUIOperationArgs(loadedDataXPath, dataOperationName, null,
                           loadedData, null, GetOperationParams(dataOperationName));

                        uiOpArgs.AddParam("UIMetadataXML", uiMetadata);

                        // The data metadata XML is forwarded only when the caller says it is the
                        // external primary structure source.
                        if (dataMetadata != null && isExternalPrimaryMetadataStructureSource)
                        {
                            uiOpArgs.AddParam("DataMetadataXML", dataMetadata);
                        }

                        uiOpArgs.AddParam("DisableUIMetadataCache", disableUIMetadataCache);
                        var uiOpRes = mainUIMetadataService.GetUIMetadata(uiOpArgs);
                        if (uiOpRes?.UIMetadata != null)
                        {
                            // A UI metadata returned by the main service replaces the caller's
                            // string for the second pass. Otherwise the original string is kept.
                            uiMetadata = uiOpRes?.UIMetadata;
                        }

                        // Second pass: the current uiMetadata is passed, and the request goes
                        // through GetUIMetadataService. For the root XPath, the first elements
                        // match, so this is the popup's own service.
                        uiOpArgs = new ExecuteUIOperationArgs(loadedDataXPath, dataOperationName, null, loadedData,
                            uiMetadata, GetOperationParams(dataOperationName));
                        uiOpArgs.AddParam("DisableUIMetadataCache", disableUIMetadataCache);
                        uiOpRes = GetUIMetadataService(loadedDataXPath)?.GetUIMetadata(uiOpArgs);

                        // Falls back to the first-pass or original UI metadata when the popup
                        // service returns nothing.
                        return uiOpRes?.UIMetadata ?? uiMetadata;
                    }, valuesDict, possibleButtons, closeAction);
            });
            // Only faults of the outer Task.Run reach this continuation. It reports them as an
            // error message on uiTaskScheduler, and the returned task still carries the fault.
            load.ContinueWith(t =>
                {
                    OnErrorOccured(new MessageEventArgs(t.Exception.ToString(), MessageType.Error));
                },
                CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted,
                uiTaskScheduler
            );
            return load;
        }

        private void ExecutePopupOperation(string operationName, Dictionary<string, object> additionalParameters)
        {
            // Unknown operations are ignored silently. For example, Undo does nothing under OK,
            // because no Undo button is registered and the caller defines none.
            if (IsDataOperationAvailable(loadedDataXPath, operationName))
            {
                var additionalParams = GetOperationParams(operationName, additionalParameters);
                ExecuteOperation(new ExecuteOperationArgs(loadedDataXPath, operationName, GetData4Operation(operationName), additionalParams));
            }
        }
        public void ExecuteClose()
        {
            ExecutePopupOperation("Close", null);
        }
        public override void ExecuteUpdate(object parameter)
        {
            // An OK-only dialog has no Update button, so confirming maps to Close. Every other
            // kind maps to Update.
            ExecutePopupOperation(PossibleButtons == PossibleResults.OK ? "Close" : "Update", parameter as Dictionary<string, object>);
        }

        public override void ExecuteCancel(object parameter)
        {
            // OK and YesNo dialogs have no Undo button, so cancelling maps to Close (for YesNo
            // this is the No button). The other kinds map to Undo.
            ExecutePopupOperation(PossibleButtons == PossibleResults.OK || PossibleButtons == PossibleResults.YesNo ? "Close" : "Undo", parameter as Dictionary<string, object>);
        }

        private void DefaultButtonImplementation(PopupButton bt, Action<MessageResult, string> closeAction,
            ExecuteOperationArgs operationArgs)
        {

            // Update, Undo and Close are the only names GetDefaultButtons produces, so every
            // default button leaves edit mode first.
            if (bt.OperationName.Equals("Update") || bt.OperationName.Equals("Undo") || bt.OperationName.Equals("Close"))
            {
                SetUIEditMode(false);
            }

            // The caller receives the button's MessageResult and the current data XML as a string,
            // or null if no data is loaded.
            closeAction?.Invoke(bt.OperationResult, loadedData?.ToString());

            // When IsUnderClosing is present and true, closing is already in progress, so DoClose
            // is not called again. If it is missing or false, the popup closes.
            if (!operationArgs.TryGetParam("IsUnderClosing", out bool underClosing) || !underClosing)
            {
                DoClose();
            }
        }

        private IDataOperationsService PreapereDataOperationService(PossibleResults possibleButtons,
            Action<MessageResult, string> closeAction)
        {
            // Holds one delegate operation per default button, each registered at the lowest
            // possible ExecutionPriority on the popup's root XPath.
            var delegatesService = new DelegatesToDataOperationsService(null);

            foreach (var bt in GetDefaultButtons(possibleButtons))
            {
                delegatesService.AddOperation(new DataOperation(loadedDataXPath, bt.OperationName) { ExecutionPriority = int.MinValue },
                    args =>
                    {
                        DefaultButtonImplementation(bt, closeAction, args);
                        // The result is built from the arguments only, so a default button never
                        // reports messages of its own.
                        return new OperationResult(args);
                    },
                    null);
            }

            // The merge routes requests with IsPopupDataXPath and combines the caller's
            // dataOperationsService with the button delegates.
            return new MergedDataOperationsService(serviceFactory, IsPopupDataXPath, dataOperationsService, delegatesService);
        }

        /// <summary>
        /// Describes one default dialog button: the operation it runs, its default label, the
        /// MessageResult passed to closeAction, and its focus, default and cancel flags.
        /// </summary>
        private class PopupButton
        {
            public string OperationName { get; set; }
            public string DisplayName { get; set; }
            public MessageResult OperationResult { get; set; }
            public bool IsFocused { get; set; }
            public bool IsDefault { get; set; }
            public bool IsCancel { get; set; }

            public PopupButton(string operationName, string displayName, MessageResult operationResult, bool isFocused, bool isDefault = false, bool isCancel = false)
            {
                OperationName = operationName;
                DisplayName = displayName;
                OperationResult = operationResult;
                IsFocused = isFocused;
                IsDefault = isDefault;
                IsCancel = isCancel;
            }
        }

        /// <summary>
        /// Maps each dialog kind to its buttons in display order. For example, AbortRetryIgnore
        /// gives Close/Abort, then Update/Retry (focused and default), then Undo/Ignore (cancel).
        /// YesNoCancel gives Update/Yes, Close/No, Undo/Cancel. A kind matched by no branch gives
        /// an empty list.
        /// </summary>
        private IList<PopupButton> GetDefaultButtons(PossibleResults possibleButtons)
        {
            var buttons = new List<PopupButton>();

            if (possibleButtons == PossibleResults.OK)
            {
                buttons.Add(new PopupButton("Close", @"OK", MessageResult.OK, true, true));
            }

            if (possibleButtons == PossibleResults.OKCancel)
            {
                buttons.Add(new PopupButton("Update", "OK", MessageResult.OK, true, true));
            }

            if (possibleButtons == PossibleResults.YesNo || possibleButtons == PossibleResults.YesNoCancel)
            {
                buttons.Add(new PopupButton("Update", "Tak", MessageResult.Yes, true, true));
                buttons.Add(new PopupButton("Close", "Nie", MessageResult.No, false));
            }

            if (possibleButtons == PossibleResults.AbortRetryIgnore)
            {
                buttons.Add(new PopupButton("Close", "Przerwij", MessageResult.Abort, false));
            }

            if (possibleButtons == PossibleResults.AbortRetryIgnore || possibleButtons == PossibleResults.CancelRetry)
            {
                buttons.Add(new PopupButton("Update", "Ponów", MessageResult.Retry, true, true));
            }

            if (possibleButtons == PossibleResults.AbortRetryIgnore)
            {
                buttons.Add(new PopupButton("Undo", "Pomiń", MessageResult.Ignore, false, false, true));
            }

            if (possibleButtons == PossibleResults.OKCancel || possibleButtons == PossibleResults.YesNoCancel || possibleButtons == PossibleResults.CancelRetry)
            {
                buttons.Add(new PopupButton("Undo", "Anuluj", MessageResult.Cancel, false, false, true));
            }

            return buttons;
        }

        private void AddButtonsToUIMetadata(PossibleResults possibleButtons)
        {
            var buttons = GetDefaultButtons(possibleButtons);
            // Computed once, before any buttons are added. If the UI metadata already marks an
            // element as focused, no added button takes focus.
            var isFocusedExists = xUIMetadata.Descendants().Where(x => x.Attribute("IsFocused")?.Value?.Equals("true") ?? false)
                .Any();
            foreach (var bt in buttons)
            {
                // A button is skipped when the UI metadata already declares an element with the
                // same DataXPath and OperationName.
                if (!xUIMetadata.Descendants().Any(x =>
                    x.Attribute("DataXPath")?.Value == loadedDataXPath && x.Attribute("OperationName")?.Value == bt.OperationName))
                {
                    // Buttons are only injected into an existing BottomToolbar. Without one, none
                    // are added.
                    var xBottomToolbar = xUIMetadata.Root.Element("BottomToolbar");
                    if (xBottomToolbar != null)
                    {
                        // If the caller's service provides this operation as a UIDataOperationExt,
                        // its display name and key gestures override the button defaults.
                        var dataOperation = dataOperationsService?.GetOperation(loadedDataXPath, bt.OperationName) as UIDataOperationExt;
                        xBottomToolbar.Add(new XElement("Button",
                            new XAttribute("DataXPath", loadedDataXPath),
                            new XAttribute("OperationName", bt.OperationName),
                            new XAttribute("DisplayName", dataOperation?.DisplayName ?? bt.DisplayName),
                            new XAttribute("Style", bt.IsDefault ? "Primary" : "Secondary"),
                            new XAttribute("IsDefault", bt.IsDefault),
                            new XAttribute("IsFocused", !isFocusedExists && bt.IsFocused),
                            new XAttribute("IsCancel", bt.IsCancel),
                            new XAttribute("KeyGestureText", dataOperation?.KeyGestureText ?? ""),
                            new XAttribute("KeyGestureDisplayText", dataOperation?.KeyGestureDisplayText ?? "")));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the ContextMenu element on first use. Later operations in the same call find it
        /// and append to it.
        /// </summary>
        private void AddContextMenuOperationsToUIMetadata(params UIDataOperation[] operationsDetails)
        {
            foreach (var operation in operationsDetails)
            {
                var element = xUIMetadata.Root.Element("ContextMenu");
                if (element == null)
                {
                    element = new XElement("ContextMenu");
                    xUIMetadata.Root.Add(element);
                }
                element.Add(new XElement("MenuItem",
                    new XAttribute("DataXPath", operation.DataXPath),
                    new XAttribute("OperationName", operation.OperationName),
                    new XAttribute("DisplayName", operation.DisplayName),
                    new XAttribute("Description", operation.Description ?? ""),
                    new XAttribute("KeyGestureText", operation.KeyGestureText ?? ""),
                    new XAttribute("KeyGestureDisplayText", operation.KeyGestureDisplayText ?? "")));
            }
        }

        private void AddDefaultOperationsToUIMetadata(PossibleResults possibleButtons)
        {
            AddButtonsToUIMetadata(possibleButtons);

            var additionalCommonOperations = new[]
            {
                "ShowXMLDataMetadataForm",
                "ShowXMLUIMetadataForm"
            };
            // Looks up operations under the "PopupBase" XPath in the merged service. Only the two
            // XML-view operations that are UIDataOperation instances are kept for the context
            // menu.
            var uiDataOperations = popupDataOperationsService.GetOperations("PopupBase")
                    .Where(o => additionalCommonOperations.Contains(o.OperationName) && o is UIDataOperation)
                    .Cast<UIDataOperation>();
            if (uiDataOperations != null && uiDataOperations.Any())
            {
                AddContextMenuOperationsToUIMetadata(uiDataOperations.ToArray());
            }
        }


    }
}
