using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    /// <summary>
    /// Drop-down sources, the reload body, the work after a load and the end of loading.
    /// </summary>
    public partial class RendererControlViewModel
    {
        const string UpdateWorkingContextOperation = "UpdateWorkingContext";

        #region Drop-down sources

        /// <summary>
        /// Items of a standard drop-down: a Read of the relation's data type with its filters. The
        /// relation is taken at call time, the one the control passes first, else the metadata's
        /// current one.
        /// </summary>
        protected Func<object, bool, object> CreateItemsSource(DataMetadataExt metadata, UIMetadata uiMetadata, UIItem parent)
        {
            return (dataRelation, ignoreCacheValues) =>
                dataProvider(metadata, dataRelation as DataRelation ?? metadata.DataRelation, ignoreCacheValues, null);
        }

        /// <summary>
        /// Items of a script line: the field (column) names of the parent metadata; both arguments
        /// are ignored.
        /// </summary>
        protected Func<object, bool, object> CreateColumnNamesSource(DataMetadataExt parentMetadata, UIMetadata uiMetadata, UIItem parent)
        {
            return (dataRelation, ignoreCacheValues) => parentMetadata?.Fields.Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Adds a dictionary entry for the typed text with "New" on the relation's data type and
        /// returns it.
        /// </summary>
        protected object NewDictionaryValue(DataMetadataExt metadata, object newItemNamePath)
        {
            try
            {
                return dataProviderOfControlRelation(metadata, newItemNamePath);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Synchronous body of ReloadContentAsync: loads the record of the current data path again
        /// and rebuilds the form for it, as LoadContent does; the loading ends on the UI scheduler.
        /// On failure the form is cleared and loadedData stays null.
        /// </summary>
        private void InternalReloadContentSync(Func<object> loadDataFunc, bool editMode, out bool? isNewData)
        {
            isNewData = null;
            using (new PerformanceMeterMAScope(nameof(InternalReloadContentSync), loadedDataXPath))
            {
                if (IsDisposed)
                {
                    return;
                }

                try
                {
                    PublishReloadingData(true);
                    // The registrations belong to the items about to be replaced. ClearData is not
                    // used: loadDataFunc reads loadedDataXPath.
                    calculatingConditionsManagers.Clear();
                    loadedDataMetadata = dataMetadataObjectCreator.GetDataMetadata(loadedDataXPath);

                    loadedData = loadDataFunc();
                    if (loadedData == null)
                    {
                        return;
                    }

                    xUIMetadata = null;
                    string operation = IsNewData() ? "New" : "Read";
                    // The old items are not updated with the new UI metadata; they are replaced
                    // below.
                    UpdateUIMetadata(operation, GetOperationParams(operation, null, null, null, editMode), false);

                    var metadata = mergeMetadataService.UpdateDataByUIMetadata(xUIMetadata, loadedDataMetadata);
                    loadedData = UpdateOnNewOperation(loadedData, metadata, editMode);

                    var loadPermissions = LoadPermissionsAsync(loadedDataMetadata, uiMetadata_.Str);
                    ClearUIItems();
                    AddUIItem(metadata, loadedData, editMode);
                    loadPermissions.Wait();

                    PrepareUIItemsAfterCreate();
                    SetSettingsKey();
                    LoadDataInUIItems();
                    PrepareUIItemsAfterDataLoad();

                    // A record reopened for editing runs Edit; when that fails the form stays in
                    // view mode.
                    if (editMode && !IsNewData() && !ExecuteEditOnLoad())
                    {
                        IsEditMode = false;
                    }

                    CheckAndUpdateWorkingContext(IsNewData(), operation, true);
                    UpdateWidgetPermissions();
                    UpdateHeaderAndHelpTopic();

                    isNewData = IsNewData();
                }
                catch (Exception ex)
                {
                    ClearAll();
                    HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Runs the optional "UpdateWorkingContext" operation of the loaded data after a load. Its
        /// result values reach the working context through StoreValues ("QueryableSources"). With
        /// silent set its messages are only logged.
        /// </summary>
        private void CheckAndUpdateWorkingContext(bool isNewData, string operationName, bool silent)
        {
            try
            {
                if (IsDisposed || workingContext == null || !IsDataOperationAvailable(loadedDataXPath, UpdateWorkingContextOperation))
                {
                    return;
                }

                var operationParams = GetOperationParams(UpdateWorkingContextOperation, new Dictionary<string, object>
                {
                    { "IsNewData", isNewData },
                    { "LoadOperation", operationName }
                });
                var result = ExecuteOperation(new ExecuteOperationArgs(loadedDataXPath, UpdateWorkingContextOperation, loadedData, operationParams));
                HandleOperationResult(result, withShowingMessage: !silent);
            }
            catch (Exception ex)
            {
                HandleException(ex, true);
            }
        }

        /// <summary>
        /// The items' rules ran while the permissions were still loading (or before the working
        /// context update), so every registered rule is evaluated again against the loaded
        /// permissions.
        /// </summary>
        protected virtual void UpdateWidgetPermissions()
        {
            if (IsDisposed)
            {
                return;
            }

            using (new UpdateManagerScope(calculatingConditionsManagers, treatUpdateAsStructuralChange: true))
            {
            }
        }

        /// <summary>
        /// End of a successful LoadContent or reload, on the UI scheduler: ends the loading, runs
        /// uiAction and raises FinalizeLoadingContent.
        /// </summary>
        protected void DoFinalizeLoadingContent(bool load, Action uiAction, XPath focusedUIItemXPath)
        {
            if (IsDisposed)
            {
                return;
            }

            EndLoadingContent();
            uiAction?.Invoke();
            DoFinalizeLoadingContent(load, focusedUIItemXPath);
        }

        /// <summary>
        /// End of a successful popup load: the popup has done the rest, so loading ends and
        /// FinalizeLoadingContent is raised.
        /// </summary>
        protected void DoFinalizeLoadingContent()
        {
            LoadingData = false;
            DoFinalizeLoadingContent(true);
        }

        /// <summary>
        /// What a built form still needs, as the popup does it: user settings, edit and new status,
        /// the form's commands and the list position; then LoadingData goes back to false and the
        /// end of reloading is published.
        /// </summary>
        private void EndLoadingContent()
        {
            if (RootItem != null)
            {
                RestoreUserSettings();
                // Leaving edit mode would end a client link, so a form in view mode only refreshes
                // its new status.
                if (IsEditMode)
                {
                    SetUIEditMode(true);
                }
                else
                {
                    RefreshNewStatus();
                }
                AddFormCommandItems(UIItems);
                UpdateCardIndexPosition();
            }
            PublishReloadingData(false);
        }

        #endregion

        /// <summary>
        /// Activates this form when a link it opened (AnonymousLink) is closed.
        /// </summary>
        internal void ActivateFromLink()
        {
            DoActivate();
        }
    }
}
