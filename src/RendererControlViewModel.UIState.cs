/*
 * Manages the renderer form's UI-side state: refreshing UI metadata from a service, a counted
 * sticky-focus mode, clearing validation, tearing down locks, data and UI items, and saving or
 * restoring per-user control settings. It also covers reloading or reverting a cached form
 * instance, collecting permission ids from metadata expressions, a per-XPath cache of data
 * operations, and filtering context menu items by mouse position. Teardown order matters.
 * ClearLocks builds its Unlock operation from loadedDataXPath, so it must run before ClearData
 * nulls that path. SaveUserSettings does nothing while isControlInCache is set, so
 * PrepeareToRevert saves settings before setting that flag.
 */
using Prism.Commands;
using Prism.Common;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.Commands;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.App.Interfaces.Navigation;
using Sage.PL.App.Interfaces.Security;
using Sage.PL.Common.Application.Extensions;
using Sage.PL.Common.Application.Utils;
using Sage.PL.Common.Controls;
using Sage.PL.Common.Controls.DTO;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.Controls.DynamicControls;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Extensions.Internals;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Filtering;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.Infrastructure.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Platform.Scripting.CodeEditor.DataContextProviders;
using Sage.PL.Common.Tools;
using Sage.PL.Common.Validators;
using Sage.PL.Common.Wpf.Core.Extensions;
using Sage.PL.Common.Wpf.ViewModel;
using Lorvomex.Common.Prism;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
    {
        /// <summary>
        /// Sends the current UI metadata text, the loaded data and the operation params to the
        /// service resolved for loadedDataXPath. It returns null if the control is disposed or no
        /// service exists for that path. New metadata is stored, and UI items are rebuilt, only
        /// when the returned text differs. Focus from the result is then applied unless setFocus is
        /// false or sticky focus is on.
        /// </summary>
        private UIOperationResult UpdateUIMetadata(string operationName, Dictionary<string, object> operationParams, bool updateUIItems = true, string changedFieldName = null, bool setFocus = true)
        {
            using (new PerformanceMeterMAScope("UpdateUIMetadata", operationName, changedFieldName, loadedDataXPath))
            {
                if (IsDisposed) return null;
                // The caller's dictionary is modified in place, so this entry remains in it after
                // the call.
                operationParams["LastOperationResult"] = lastOperationResult;
                var currentUIMetadata = uiMetadata_.Str;
                var dataArgs = new ExecuteUIOperationArgs(loadedDataXPath, operationName, changedFieldName, loadedData, currentUIMetadata, operationParams);
                // With no service for the path the result is null and nothing is updated, but the
                // call counter below still increments.
                var result = GetUIMetadataService(loadedDataXPath)?.GetUIMetadata(dataArgs);

                callsCounterOf_UpdateUIMetadata++;

                if (result != null)
                {
                    // The comparison is ordinal, so an identical metadata string skips storing and
                    // rebuilding, though a focus target in the result is still applied below.
                    if (result.UIMetadata != null && !string.Equals(result.UIMetadata, currentUIMetadata))
                    {
                        // Zapisywanie UIMetadata i podmiana UIItems
                        uiMetadata_.Assign(result.UIMetadata);

                        // Bardzo ważne !!
                        // Jeżeli w "result.UIMetadata" nie ma informacji o tym, który z "uiItem-ow" ma stracić focus, nie można przekazywać do klienta aktywnego elementu.
                        // Dlatego usuwam informację o focusie z UI metadanych (ale tylko gdy "result.FocusedUiItemXPath" == null !!)

                        var focusedXPath = RemoveFocusedFromUIMetadata();
                        // The focus marker removed from the metadata is used only when the service
                        // named no target. For example, if the result has no FocusedUiItemXPath
                        // and the metadata marked item X as focused, focus goes to X.
                        if (XPath.IsNullOrEmpty(result.FocusedUiItemXPath))
                        {
                            result.FocusedUiItemXPath = focusedXPath;
                        }

                        // With updateUIItems false the new metadata is stored, but the items keep
                        // their previous state until UpdateUIItemsWithUIMetadata runs later.
                        if (updateUIItems)
                        {
                            UpdateUIItemsWithUIMetadata();
                        }
                    }

                    // While sticky focus is on, the result's focus target is ignored, so the
                    // element holding focus keeps it.
                    if (setFocus && !StickyFocusMode)
                    {
                        if (!XPath.IsNullOrEmpty(result?.FocusedUiItemXPath))
                        {
                            FocusItem(result.FocusedUiItemXPath);
                        }
                    }
                }
                return result;
            }
        }

        #region Sticky focus

        /// <summary>
        /// Works as a counter, not a flag. Each set to true increments it, each set to false
        /// decrements it, and the mode is on while the count is above zero. Example: true, true
        /// gives 2, false gives 1 (still on), and a second false gives 0 (off).
        /// </summary>
        public bool StickyFocusMode
        {
            get { return 0 < stickyFocus_; }
            set
            {
                bool sendMessage;
                if (value == true)
                {
                    // Interlocked keeps concurrent changes consistent. StickyFocusChanged is
                    // published only on the 0→1 and 1→0 transitions, so nested lock/unlock pairs
                    // send one message each way.
                    sendMessage = (1 == Interlocked.Increment(ref stickyFocus_));
                }
                else
                {
                    sendMessage = (0 == Interlocked.Decrement(ref stickyFocus_));
                }
                if (sendMessage)
                {
                    SignalManager?.Publish(new StickyFocusChanged(value));
                }
            }
        }

        /// <summary>
        /// Forwards a lock message only while the mode is already on. Lock true adds a level and
        /// lock false releases one, so these messages can never start sticky mode.
        /// </summary>
        private void OnStickyFocusLock(LockStickyFocus stickyFocus)
        {
            if (StickyFocusMode)
            {
                StickyFocusMode = stickyFocus.Lock;
            }
        }

        #endregion

        #region Walidacje

        /// <summary>
        /// A null item means the root item. Nothing happens when there is no root either.
        /// </summary>
        private void ClearValidationMessages(UIItem uiItem = null, bool forceFire = false)
        {
            if (uiItem == null) uiItem = RootItem;
            if (uiItem != null)
            {
                // Messages are re-fired when the caller forces it or the item had a validation
                // status other than OK, so views showing old errors get refreshed and clean items
                // cause no events.
                forceFire = forceFire || (uiItem.ValidationStatus != MessageSeverity.OK);
                // The status check above runs before clearing, because clearing may reset the
                // status to OK and hide that the item had messages to withdraw.
                uiItem.ClearValidationMessages(false);
                if (forceFire)
                {
                    uiItem.FireAllValidationMessages(true);
                }
            }
        }

        #endregion

        #region IU metadane (uiXDataList), UIItems

        /// <summary>
        /// Oczyszczenie wszystkiego
        /// </summary>
        protected void ClearAll()
        {
            // The update dispatcher is cleared first so no queued update runs against data being
            // removed. Locks are released before ClearData because the Unlock operation needs
            // loadedDataXPath, which ClearData sets to null.
            ClearUpdateDispatcher();
            ClearLocks();
            ClearData();
            ClearUIItems();
        }

        protected void ClearLocks()
        {
            // The Unlock operation runs only when something is locked. Names are copied to a new
            // list before LockedResources.Clear, so the operation params keep the full set.
            if ((LockedResources.Any()))
            {
                var names = LockedResources.ToList();
                var unlockParams = GetOperationParams("Unlock", new Dictionary<string, object> { { "#ResourcesToUnlock", names } });
                var opArgs = new ExecuteOperationArgs(loadedDataXPath, "Unlock", null, unlockParams);
                ExecuteOperation(opArgs);
                LockedResources.Clear();
            }
        }

        protected void ClearData()
        {
            // Notification handlers are removed only when data was loaded. One registration covers
            // the loaded data name and the other the two definition names.
            if (loadedDataXPath != null)
            {
                dataNotificationsService.UnregisterFromDataNotifications(new string[] { LoadedDataName }, OnDataChangeNotification);
                dataNotificationsService.UnregisterFromDataNotifications(new string[] { "WorkParameter", "ClasificationDefinition" }, OnDefinitionChangeNotification);
            }
            // Every per-document field is reset here, including the operations cache, so
            // GetDataOperations fetches again for the next document.
            loadedDataXPath = null;
            loadedData = null;
            originalLoadedData_.Clear();
            storedData_.Clear();
            xUIMetadata = null;
            loadedDataMetadata = null;
            cachedOperations.Clear();
            calculatingConditionsManagers.Clear();
        }

        /// <summary>
        /// Items are disposed before removal, and collection notifications are suppressed while
        /// clearing. Exceptions go to HandleException instead of reaching the caller.
        /// </summary>
        protected void ClearUIItems()
        {
            try
            {
                DisposeUIItems();
                UIItems.SuppressNotifications = true;
                UIItems.Clear();
                UIItems.SuppressNotifications = false;
                contextMenuItemsAll?.Clear();
                contextMenuItems = null;

                KeyboardShortsuts?.Clear();
            }
            catch (Exception ex)
            {
                HandleException(ex, true);
            }
        }
        #endregion

        #region User settings

        /// <summary>
        /// Collects every UI item implementing the settings-subscriber interface, plus the form
        /// state dictionary manager, so form-level state is saved and restored together with the
        /// controls.
        /// </summary>
        private IEnumerable<Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces.IUserSettingsSubscriber> GetUserSettingsItems()
        {
            var result = UIItems.GetAllUIItemsOfType<Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces.IUserSettingsSubscriber>(true, true).ToList();
            result.Add(_formStateDictionaryManager);
            return result;
        }

        /// <summary>
        /// Builds a FormUserSettings from each subscriber that uses settings, keyed by its
        /// subscriber name, and skips subscribers returning a null dictionary. Any exception is
        /// caught and ignored, so saving never interrupts the caller.
        /// </summary>
        public void SaveUserSettings()
        {
            using (new PerformanceMeterMAScope("SaveUserSettings", loadedDataXPath))
            {
                try
                {
                    if (isControlInCache)
                    {
                        // To nie jest ostatni podgląd tego samego formatki
                        return;
                    }
                    else if (RootItem?.UseUserSettings == true)
                    {
                        FormUserSettings newUserSettings = new FormUserSettings();
                        GetUserSettingsItems().Where(x => x.UseUserSettings).ToList().ForEach(x =>
                        {
                            var dict = x.GetUserSettings();
                            if (dict != null) newUserSettings.SetProps(x.UserSettingsSubscriberName, dict);
                        });
                        // When the key is unchanged and settings are already held, the held object
                        // is updated in place. Otherwise the new set replaces it and the key is
                        // recorded before persisting under the module code and key.
                        if (RootItem.SettingsKeyName == CurrentSettingsKey && CurrentUserSettings != null)
                        {
                            CurrentUserSettings.Update(newUserSettings);
                        }
                        else
                        {
                            CurrentSettingsKey = RootItem.SettingsKeyName;
                            CurrentUserSettings = newUserSettings;
                        }
                        GetDataOperationsService(loadedDataXPath).UpdateUserSettings(applicationInfo.ModuleCode, RootItem.SettingsKeyName, "Ustawienia kontrolek", CurrentUserSettings);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Raising the "SettingsKeyName" modification lets the root item recompute its key. The
        /// method returns true when the key text changed, and a change between null and a value
        /// also counts. PrepeareToRevert uses this to decide whether to restore settings.
        /// </summary>
        protected bool SetSettingsKey()
        {
            string old = RootItem?.SettingsKeyName;
            AttributeModificationManager?.Raise("SettingsKeyName", null);
            return !string.Equals(old, RootItem?.SettingsKeyName);
        }

        /// <summary>
        /// Reads stored settings for the root item's key. Nothing is applied when none are stored,
        /// and exceptions are swallowed as in SaveUserSettings.
        /// </summary>
        protected void RestoreUserSettings()
        {
            using (new PerformanceMeterMAScope("RestoreUserSettings", loadedDataXPath))
            {
                try
                {
                    if (RootItem?.UseUserSettings == true)
                    {
                        FormUserSettings userSettings = GetDataOperationsService(loadedDataXPath).ReadUserSettings<FormUserSettings>(applicationInfo.ModuleCode, RootItem.SettingsKeyName, "Ustawienia kontrolek");
                        if (userSettings != null)
                        {
                            // OrderByDescending on a bool puts true first, so subscribers whose
                            // names end with the root-joined FunctionKeys node path receive their
                            // settings before all others.
                            var toBeUpdated = GetUserSettingsItems().Where(x => x.UseUserSettings).OrderByDescending(x => x.UserSettingsSubscriberName.EndsWith(XPathExtensions.JoinWithRoot(UIMetadataNodes.FunctionKeys))).ToList();
                            if(toBeUpdated.Count>0)
                            {
                                // BeforeUserSettingsApplication runs once, with descriptors of the
                                // UIItem subscribers and the stored settings. The form state
                                // manager is left out by OfType because it is not a UIItem.
                                var selected = toBeUpdated.OfType<UIItem>().Select(x => new SettingDescriptor { Name = x.Name, Key = x.UserSettingsSubscriberName, XPath = x.XPath }).ToList();
                                var opArgs = new ExecuteOperationArgs(loadedDataXPath, "BeforeUserSettingsApplication", loadedData, new Dictionary<string, object> { { "SelectedItems", selected }, { "UserSettings", userSettings }, { "Optional", true } });
                                ExecuteOperation(opArgs);
                            }
                            toBeUpdated.ForEach(x =>
                            {
                                // Only subscribers with stored entries are changed, and the others
                                // keep their current state.
                                if (userSettings.HasUIItemProps(x.UserSettingsSubscriberName))
                                {
                                    x.SetUserSettings(userSettings.GetProps(x.UserSettingsSubscriberName));
                                }
                            });

                            // Recording the key and object lets a later SaveUserSettings update
                            // this same object when the key has not changed.
                            CurrentSettingsKey = RootItem.SettingsKeyName;
                            CurrentUserSettings = userSettings;
                        }
                    }
                }
                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Czy instancja kontrolki może być użyta w trybie cache (Fast frame reopening).
        /// </summary>
        public bool CanUseInstanceInCacheMode { get => (!forceFullReload) && !IsAnyUIItemBusy(); }

        /// <summary>
        /// Przeładowuje dane - do ponownego użycia starego podglądu (dla trybu "full frame reopening" - zwykłe przeładowanie).
        /// A dla "fast frame reopening" patrz metoda "SetCachedData".
        /// </summary>
        public async Task<bool> ReloadContentAsync(int id, Dictionary<string, object> inputParams, bool editMode)
        {
            using (new PerformanceMeterMAScope("ReloadContent",  loadedDataXPath))
            {
                // Clearing isControlInCache lets SaveUserSettings persist again for this view. The
                // input params are stored before data is loaded.
                isControlInCache = false;
                LoadingData = true;
                calculatingConditionsManagers.SetInitialState();
                StoreValues(inputParams, true);
                var result = await InternalReloadContentAsync(() => LoadData(loadedDataXPath, id), editMode);
                // On failure, finalization runs here with false and LoadingData is cleared.
                if (result == false)
                {
                    DoFinalizeLoadingContent(false);
                    LoadingData = false;
                }
                return result;
            }
        }

        /// <summary>
        /// Loading runs on the thread pool through InternalReloadContentSync, which reports through
        /// its out argument whether the data is new. It returns false if loadedData is still null.
        /// Otherwise finalization and the DirtyFlag reset run on uiTaskScheduler.
        /// </summary>
        private async Task<bool> InternalReloadContentAsync(Func<object> loadDataFunc, bool editMode)
        {
            using (new PerformanceMeterMAScope("InternalReloadContentAsync",  loadedDataXPath))
            {
                bool? isNewData = null;
                // isNewData is set inside the task and read only after awaiting it, so the
                // continuation sees the value written by the load.
                var task = Task.Run(() => InternalReloadContentSync(loadDataFunc, editMode, out isNewData));
                await task;
                if (loadedData == null)
                {
                    return false;
                }
                // Dalsza część ewentualnych operacji (AfterDataRead i AfterContentRead) w głównym wątku
                await task.ContinueWith(t =>
                {
                    // A null isNewData counts as not new.
                    DoFinalizeLoadingContent(isNewData == true, null, null);
                    DirtyFlag = false;
                }, uiTaskScheduler);

                // A form that produced no UI items counts as a failed reload, so
                // ReloadContentAsync then finalizes with false.
                return UIItems.Any();
            }
        }

        #region IU Revert mechanism 

        /// <summary>
        /// Indicates if the form is reverting.
        /// </summary>
        protected bool IsRevertingFrame { get; private set; }

        /// <summary>
        /// The flag is set before publishing so subscribers that read IsRevertingFrame see the new
        /// value.
        /// </summary>
        private void PublishRevertingFrame(bool start)
        {
            IsRevertingFrame = start;
            SignalManager?.Publish(new RevertingFrame(start));
        }

        /// <summary>
        /// Resets the form for reuse from cache. Settings are saved before isControlInCache is set,
        /// because SaveUserSettings returns early when cached. Data is then replaced with the
        /// initial data for the path. If that changes the settings key, the new key's settings are
        /// restored. Exceptions propagate, but the finally block always clears the revert flag and
        /// LoadingData.
        /// </summary>
        public bool PrepeareToRevert()
        {
            using (new PerformanceMeterMAScope("PrepeareToRevert",  loadedDataXPath))
            {
                try
                {
                    PublishRevertingFrame(true);
                    ClearUpdateDispatcher();
                    SaveUserSettings();
                    RootItem?.ClearValidationMessages(false);
                    ClearLocks();
                    isControlInCache = true;
                    LoadingData = true;
                    loadedData = xmlCreationService.GetInitialData(loadedDataXPath);
                    UpdateUIItemsWithNewData(loadedData);
                    if (SetSettingsKey())
                    {
                        RestoreUserSettings();
                    }
                    // After the silent root clear above, this forced pass fires messages even when
                    // the root status is OK, so views drop what the previous document showed.
                    ClearValidationMessages(null, true);
                    ClearDataInUIItems();
                    IsEditMode = false;
                    UpdateHeaderAndHelpTopic();
                    Client_EndLink();
                    Server_EndLink();
                    MemoryCleanupHelper.Collect(false);
                    return true;
                }
                finally
                {
                    PublishRevertingFrame(false);
                    LoadingData = false;
                }
            }
        }

        #endregion
        #region IU Permissions

        /// <summary>
        /// Gathers ids from data metadata and from UI metadata expressions on the thread pool,
        /// removes duplicates, and loads their permission data. It then tells the condition
        /// managers that permissions are available. ConfigureAwait(true) resumes on the caller's
        /// context.
        /// </summary>
        protected async Task LoadPermissionsAsync(DataMetadata metadata, string xmlUIMetadata)
        {
            await Task.Run(() =>
            {
                List<string> perms = GetDataMetadataPermissions(metadata);
                var rPerms = GetExpressionPermissions(xmlUIMetadata);
                if (rPerms != null)
                {
                    perms.AddRange(rPerms);
                }
                perms = perms.Distinct().ToList();

                permisionsData = permissionsService.GetPermissionsData(perms);
                calculatingConditionsManagers.PermissionsLoaded();
            }).ConfigureAwait(true);
        }

        /// <summary>
        /// First collects ids set directly in Modifiable.PermissionId, then ids referenced in rule
        /// expressions, keeping duplicates. A non-null Rule takes precedence over Rules. A node
        /// whose Rule has an empty expression is skipped even if Rules has expressions, because the
        /// filter then checks only Rule.
        /// </summary>
        private List<string> GetDataMetadataPermissions(DataMetadata metadata)
        {
            List<string> result = new List<string>();
            foreach (var m in metadata.GetAsFlatList(m => !string.IsNullOrEmpty(m.Modifiable?.PermissionId)))
            {
                result.Add(m.Modifiable.PermissionId);
            }

            foreach (var m in metadata.GetAsFlatList(m => (m.Modifiable == null) ? false : ((m.Modifiable.Rule != null) ? !string.IsNullOrEmpty(m.Modifiable.Rule.Expression) : (m.Modifiable.Rules != null && m.Modifiable.Rules.Any(r => !string.IsNullOrEmpty(r.Expression))))))
            {
                var rule = m.Modifiable.Rule;
                if (rule != null)
                {
                    var rPerms = GetExpressionPermissions(rule.Expression);
                    if (rPerms != null)
                    {
                        result.AddRange(rPerms);
                    }
                }
                else
                {
                    if (m.Modifiable.Rules != null)
                    {
                        foreach (var r in m.Modifiable.Rules)
                        {
                            if (!string.IsNullOrEmpty(r.Expression))
                            {
                                var rPerms = GetExpressionPermissions(r.Expression);
                                if (rPerms != null)
                                {
                                    result.AddRange(rPerms);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matches $Permission('id') and captures the text between the quotes. For example,
        /// "$Permission('a') or $Permission('b')" yields "a" and "b".
        /// </summary>
        private string PermsPattern { get => "\\$Permission[(]'(?<permId>([^)]+))'[)]"; }

        /// <summary>
        /// Returns null rather than an empty list when nothing matches, so callers check for null.
        /// txt must not be null, since Regex.Matches throws on null input.
        /// </summary>
        private List<string> GetExpressionPermissions(string txt)
        {
            List<string> result = null;
            Regex rx = new Regex(PermsPattern);
            foreach (Match match in rx.Matches(txt))
            {
                var permId = match.Groups["permId"]?.Value;
                if (!string.IsNullOrWhiteSpace(permId))
                {
                    if (result == null) result = new List<string>();
                    // Whitespace-only ids are skipped, and escape sequences in each id are
                    // translated before adding.
                    result.Add(ODataParseHelper.TranslateEscapeSequence(permId));
                }
            }
            return result;
        }

        #endregion

        #region IU Shortcuts

        /// <summary>
        /// Plain backing field with no change notification.
        /// </summary>
        private List<KeyGesture> SpecialKeyGestures_;
        public List<KeyGesture> SpecialKeyGestures
        {
            get { return SpecialKeyGestures_; }
            set { SpecialKeyGestures_ = value; }
        }

        #endregion

        #region IU Data operations

        /// <summary>
        /// Pre-fetches operations for every complex item's XPath so later lookups hit the cache.
        /// </summary>
        private void FillDataOperationsCache()
        {
            foreach (ComplexUIItem complexItem in UIItems.GetAllComplexUIItems())
            {
                GetDataOperations(complexItem.XPath);
            }
        }

        /// <summary>
        /// Looks up the cache by data XPath under a lock. A null from GetOperations is cached too,
        /// so a path without operations is not queried again until ClearData clears the cache.
        /// </summary>
        private IList<DataOperation> GetDataOperations(string dataXPath)
        {
            lock (cachedOperationsLock)
            {
                if (!cachedOperations.TryGetValue(dataXPath, out var result))
                {
                    result = GetOperations(dataXPath);
                    cachedOperations.Add(dataXPath, result);
                }
                return result;
            }
        }

        protected DataOperation GetDataOperation(string dataXPath, string operationName)
        {
            var operations = GetDataOperations(dataXPath);
            if (operations == null) return null;

            // Names compare ordinally and case-sensitively, and the first match wins.
            return operations.FirstOrDefault(o => string.Equals(o.OperationName, operationName, StringComparison.Ordinal));
        }

        public virtual bool IsDataOperationAvailable(string dataXPath, string operationName)
        {
            return GetDataOperation(dataXPath, operationName) != null;
        }

        #endregion

        #region IU Commands

        /// <summary>
        /// Indywidualne polecenia przypisane do formularza. 
        /// </summary>
        public virtual ObservableCollection<ICommandPlugin> Commands { get => RootItem?.Commands; }

        #endregion

        #region IU Button items 

        protected ObservableCollection<ButtonItem> ButtonItems { get => RootItem?.ButtonItems; }

        /// <summary>
        /// Returns the top-level buttons followed by the children of each MultiButtonItem, which
        /// itself stays in the list. Only one nesting level is expanded, and the result is null
        /// when there is no root item.
        /// </summary>
        public virtual IEnumerable<ButtonItem> ButtonItemsAll
        {
            get
            {
                var buttonItems = ButtonItems;
                if (buttonItems == null) return null;

                return buttonItems.Concat(ButtonItems.OfType<MultiButtonItem>().SelectMany(x => x.ButtonItems));
            }
        }

        #endregion

        #region IU Context menu operations

        /// <summary>
        /// Returns a copy, so callers changing the list do not alter the stored items.
        /// </summary>
        public virtual List<CardIndexMenuOperation> ContextMenuItemsAll
        {
            get
            {
                List<CardIndexMenuOperation> result = new List<CardIndexMenuOperation>();
                result.AddRange(contextMenuItemsAll);
                return result;
            }
        }

        /// <summary>
        /// Returns a copy of the prepared visible items and raises CanExecuteChanged on each
        /// DelegateCommand&lt;CardIndexCommandParam&gt;, so enabled states are re-evaluated on
        /// every read. The list is empty when nothing has been prepared.
        /// </summary>
        public virtual List<CardIndexMenuOperation> ContextMenuItems
        {
            get
            {
                List<CardIndexMenuOperation> result = new List<CardIndexMenuOperation>();
                if (contextMenuItems != null)
                {
                    foreach (var mi in contextMenuItems)
                    {
                        (mi.Command as DelegateCommand<CardIndexCommandParam>)?.RaiseCanExecuteChanged();
                        result.Add(mi);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// With no IsMouseOverUIItem delegate, every item is visible. Otherwise an item with a
        /// target is kept only when the mouse is over that target, and items without a target are
        /// always kept. The result is cached per target, so three items on target A plus one
        /// untargeted item call the delegate once; if the mouse is not over A, only the untargeted
        /// item remains.
        /// </summary>
        public void PrepereVisibleContextMenuItems()
        {
            contextMenuItems = new List<CardIndexMenuOperation>();
            if (IsMouseOverUIItem == null)
            {
                contextMenuItems.AddRange(contextMenuItemsAll);
            }
            else
            {
                Dictionary<object, bool> isMouseOverByTarget = new Dictionary<object, bool>();
                foreach (var menuItem in contextMenuItemsAll)
                {
                    if (menuItem.ExtraObject != null)
                    {
                        if (!isMouseOverByTarget.ContainsKey(menuItem.ExtraObject))
                            isMouseOverByTarget[menuItem.ExtraObject] = IsMouseOverUIItem.Invoke(menuItem.ExtraObject);
                        if (isMouseOverByTarget[menuItem.ExtraObject])
                            contextMenuItems.Add(menuItem);
                    }
                    else
                        contextMenuItems.Add(menuItem);
                }
            }
        }

        #endregion
    }
}
