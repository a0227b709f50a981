/*
 * Holds the core state of a WPF view model that renders a metadata-driven form: the loaded record
 * as XML, the UI items bound to it, and the services that run data operations on it. The
 * constructor stores the injected services and resolves the commands, attribute-modification and
 * expression managers. It initializes each one with this view model and then registers all three
 * with calculatingConditionsManagers. An operation flows from ExecuteOperation through
 * ExecuteOperationWithBusyIndicator to ExecuteOperationImplementation, and the values it returns
 * go through StoreValues into the form state manager. Three XML copies of the record are kept: the
 * working copy, the diff baseline that GetData compares against, and a snapshot taken at the last
 * full up-to-date load.
 */
using Prism.Events;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Application;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Events;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Interfaces;
using Sage.PL.Common.Metadata.API.KD;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.API.Resources;
using Sage.PL.Common.Metadata.API.Services;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
using Sage.PL.Common.Metadata.Infrastructure;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Providers;
using Sage.PL.Common.Wpf.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Sage.PL.Common.Metadata.API.Exceptions;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Common;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Enums;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.KD;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.UIItems.UIItemGenerators;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Control;
using Sage.PL.Common.Wpf.Converters;
using Sage.PL.Common.Wpf.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.UIItems.Properties;
using Windows_Interop = System.Windows.Interop;
using Sage.PL.Common.Metadata.API.Dashboards;
using Sage.PL.Common.Metadata.ApplicationLayer.Server;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Exceptions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using Sage.PL.Common.Wpf.Providers;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Services;
using System.Windows.Threading;
using Sage.PL.Common.Platform.Scripting.Repl.Intellisense;
using Sage.PL.Common.Metadata.API.UIServices;
using DevExpress.Utils.Serializing;
using Sage.PL.Common.Metadata.ApplicationLayer.Common.Registration;
using Sage.PL.Common.Metadata.API.DataModifications;
using Sage.PL.Common.Wpf.Navigation;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.KD.Search;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Managers;
using Sage.PL.Common.Tools.Windows;
using Sage.PL.Common.Metadata.API.DataOperations.ModalWindows;
using Sage.PL.Common.Metadata.API.Monitoring;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
    {
        #region Fields

        /// <summary>
        /// Services injected through the constructor; the protected ones are also reachable from
        /// derived view models that override the service lookup hooks.
        /// </summary>
        protected readonly IDataMetadataObjectCreator dataMetadataObjectCreator;
        protected readonly IXmlCreationService xmlCreationService;
        protected readonly CalculatingConditionsManagers calculatingConditionsManagers;
        protected readonly IMainUIMetadataService defaultUIMetadataService;
        protected readonly IMainDataOperationsService defaultDataOperationsService;
        protected readonly IDataNotificationsService dataNotificationsService;
        protected readonly IDataToValuesService dataToValuesService;
        protected readonly IMergeMetadataService mergeMetadataService;
        protected readonly ICustomFieldsService customFieldsService;
        protected readonly IDataMetadataService dataMetadataService;
        readonly IOperationsPermissionsService permissionsService;
        readonly IWorkParametersService workParametersService;
        readonly ICustomizeIntellisenseService customizeIntellisenseService;
        readonly IEnumValueProvider enumValueProvider;
        protected readonly IApplicationInfo applicationInfo;
        protected readonly IServiceFactory serviceFactory;
        readonly ITraceLogger traceLogger;
        readonly ISearchColumnFilter searchColumnFilterService;
        /// <summary>
        /// Passed to BindingOperations.EnableCollectionSynchronization, so WPF takes this lock when
        /// it reads UIItems, which lets UIItems be changed from non-UI threads under the same lock.
        /// </summary>
        readonly object lockObj = new object();
        /// <summary>
        /// Makes ExecuteOperation calls on the loaded record run one at a time, so that refreshing
        /// the args, writing a ValueChanged value, running the operation and setting
        /// lastOperationResult happen as one unit.
        /// </summary>
        readonly object lockOperation = new object();
        /// <summary>
        /// Key/value form state; StoreValues writes into it and CreatedForCache reads its
        /// "CacheMode" entry.
        /// </summary>
        readonly FormStateDictionaryManager _formStateDictionaryManager;

        protected TaskScheduler uiTaskScheduler;

        /// <summary>
        /// The first element is read as the root ComplexUIItem by RootItem, HelpTopic,
        /// BackgroundColor and GetTitle.
        /// </summary>
        public virtual SmartObservableCollection<UIItem> UIItems { get; } = new SmartObservableCollection<UIItem>();

        protected Application.WorkingContext workingContext;
        protected HashSet<string> LockedResources { get; } = new HashSet<string>();

        private const int dedlockSqlExceptionNumber = 1205;
        /// <summary>
        /// Set only in the locked branch of ExecuteOperation, so operations on data outside the
        /// loaded record leave it unchanged.
        /// </summary>
        protected OperationResult lastOperationResult;

        /// <summary>
        /// Working copy of the record that edits go into; read through loadedData, whose setter
        /// goes through SetLoadedData.
        /// </summary>
        protected readonly XData loadedData_ = new XData();
        /// <summary>
        /// Deep copy taken by SetLoadedData only when data is loaded up to date and not as an auto
        /// update; auto updates leave it at the earlier snapshot.
        /// </summary>
        protected readonly XData originalLoadedData_ = new XData();
        AnonymousLink anonymousLink;

        /// <summary>
        /// Root path of the loaded record; "Id" is joined to it to find the record id, and its
        /// first element decides which branch ExecuteOperation takes.
        /// </summary>
        protected string loadedDataXPath;
        /// <summary>
        /// Fallback id returned by GetRecordId when the data has no usable Id or holds 0.
        /// </summary>
        protected int? loadedDataId;
        /// <summary>
        /// Raw flag behind IsRecordUpToDate; the property also reports false for new records, while
        /// NeedsRecordUpdate reads this field directly.
        /// </summary>
        protected bool isRecordUpToDate;
        protected DataMetadata loadedDataMetadata;

        /// <summary>
        /// Baseline that ChangesData and ModificationData transfers are diffed against; when it is
        /// empty, GetData always sends full data.
        /// </summary>
        protected readonly XData storedData_ = new XData();
        protected readonly XData uiMetadata_ = new XData();

        private object dataChangeNotificationLockObject = new object();      
        CancellationTokenSource dataChangeNotificationTokenSource;

        int callsCounterOf_UpdateUIMetadata;
        int stickyFocus_;

        private string NotificationDataName { get; set; }
        private Dictionary<string, string> RelatedNotifications { get; set; }
        private int LockOwner { get; set; }
        private int LockType { get; set; }
        private bool QueryLock { get; set; }

        private Dictionary<string, IList<DataOperation>> cachedOperations = new Dictionary<string, IList<DataOperation>>();
        private object cachedOperationsLock = new object();

        #endregion

        #region ctor

        /// <summary>
        /// Order matters here: _formStateDictionaryManager is created from
        /// calculatingConditionsManagers first, and the three managers are initialized with this
        /// view model before being registered, so the CommandsManager, AttributeModificationManager
        /// and ExpressionsManager properties only return them after that registration.
        /// </summary>
        public RendererControlViewModel(
            IDataMetadataObjectCreator dataMetadataObjectCreator,
            IXmlCreationService xmlCreationService,
            CalculatingConditionsManagers calculatingConditionsManagers,
            IMainUIMetadataService uiMetadataService,
            IMainDataOperationsService dataOperationsService,
            IDataNotificationsService dataNotificationsService,
            IDataToValuesService dataToValuesService,
            IMergeMetadataService mergeMetadataService,
            ICustomFieldsService customFieldsService,
            IDataMetadataService dataMetadataService,
            IOperationsPermissionsService permissionsService,
            IWorkParametersService workParametersService,
            ICustomizeIntellisenseService customizeIntellisenseService,            
            IEventAggregator eventAggregator,
            IApplicationInfo applicationInfo,
            IServiceFactory serviceFactory,
            IEnumValueProvider enumValueProvider,
            ITraceLogger traceLogger,
            ISearchColumnFilter searchColumnFilterService
        )
        {
            this.defaultDataOperationsService = dataOperationsService;
            this.dataMetadataObjectCreator = dataMetadataObjectCreator;
            this.calculatingConditionsManagers = calculatingConditionsManagers;
            this.xmlCreationService = xmlCreationService;
            this.defaultUIMetadataService = uiMetadataService;
            this.dataToValuesService = dataToValuesService;
            this.dataNotificationsService = dataNotificationsService;
            this.mergeMetadataService = mergeMetadataService;
            this.customFieldsService = customFieldsService;
            this.dataMetadataService = dataMetadataService;
            this.applicationInfo = applicationInfo;
            this.serviceFactory = serviceFactory;
            this.enumValueProvider = enumValueProvider;
            this.traceLogger = traceLogger;
            this.searchColumnFilterService = searchColumnFilterService;
            this._formStateDictionaryManager = new FormStateDictionaryManager(calculatingConditionsManagers);

            CreateMasterSignalManager(eventAggregator);

            this.permissionsService = permissionsService;
            this.workParametersService = workParametersService;
            this.customizeIntellisenseService = customizeIntellisenseService;

            // Lets WPF bindings read UIItems while other threads change it, using lockObj.
            BindingOperations.EnableCollectionSynchronization(UIItems, lockObj);

            uiTaskScheduler = TaskSchedulerHelper.UITaskScheduler;

            // The link wraps this view model itself.
            anonymousLink = new AnonymousLink(this);

            workingContext = new Application.WorkingContext();

            // access dictionary when opening windows
            // to avoid error for WCF with enabled permissions
            defaultDataOperationsService.GetOperation(XPathExtensions.JoinWithRoot("Dictionary"));

            var commandsManager = serviceFactory.Resolve<CommandsManager>();
            // Command execution and can-execute checks are routed through the Safe wrappers of
            // this view model rather than called on the operations directly.
            commandsManager.Initialize(this, (uiItem, operation, commandParam) => SafeOperationCommandExecuted(uiItem, operation, commandParam), (uiItem, operation) => SafeCanExecuteOperationCommand(uiItem, operation));

            var attributeModificationManager = serviceFactory.Resolve<AttributeModificationManager>();
            attributeModificationManager.Initialize(this);

            var expressionManager = serviceFactory.Resolve<ExpressionsManager>();
            expressionManager.Initialize(this);

            // Runs after each manager's Initialize, so all three already hold this view model when
            // they are registered.
            calculatingConditionsManagers.Initialize(commandsManager, attributeModificationManager, expressionManager);

            SpecialKeyGestures = new List<KeyGesture>(new KeyGesture[]
            {
                new KeyGesture(Key.F1, ModifierKeys.Control),
                new KeyGesture(Key.Return, ModifierKeys.Control),
                new KeyGesture(Key.Return, ModifierKeys.Shift),
                new KeyGesture(Key.Left, ModifierKeys.Control),
                new KeyGesture(Key.Right, ModifierKeys.Control),
                new KeyGesture(Key.PageUp, ModifierKeys.Control),
                new KeyGesture(Key.PageDown, ModifierKeys.Control),
                new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift),
                new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift),
                new KeyGesture(Key.Return, ModifierKeys.Control | ModifierKeys.Shift)
            });

            // These are static calls, so they run again for every view model created; they exclude
            // Read on the two dictionary element paths from ExecuteOperation measurement.
            PerformanceMeterMA.Exclude("ExecuteOperation", "Read,/DictionaryElement");
            PerformanceMeterMA.Exclude("ExecuteOperation", "Read,/TradeDictionaryElement");
        }
        #endregion

        #region Events

        public event EventHandler<MessageEventArgs> UserMessage;
        public event EventHandler<MessageEventArgs> ErrorOccured;
        public event EventHandler<ValidationInfoEventArgs> ProcessValidationResults;
        public event Action Activate;
        public event Action Bury;
        public event Action Minimize;
        public event Action<FormStateChange> Close;
        public event Action EndEdit;
        public event Action AddMenuOperationsInputBindings;
        public event Action RefreshFocused;
        public event Func<object, bool> IsMouseOverUIItem;
        public event Action<bool> FinalizeOperation;
        public event Action<bool, XPath> FinalizeLoadingContent;
        #endregion

        /// <summary>
        /// The base subscriptions run first. Link ping and push are subscribed at global scope and
        /// sticky focus at application scope; all three handlers run on the publishing thread,
        /// which need not be the UI thread.
        /// </summary>
        protected override void SubscribeSignals()
        {
            base.SubscribeSignals();
            SignalManager.Subscribe<PingLinkDataEvent>(OnPingLinkData, EventPubSubScope.Global, ThreadOption.PublisherThread, false);
            SignalManager.Subscribe<PushLinkDataEvent>(OnPushLinkData, EventPubSubScope.Global, ThreadOption.PublisherThread, false);
            SignalManager.Subscribe<LockStickyFocus>(OnStickyFocusLock, EventPubSubScope.Application, ThreadOption.PublisherThread, false);
        }

        /// <summary>
        /// Hook for derived view models; the default ignores the path and always returns the
        /// injected service.
        /// </summary>
        protected virtual IUIMetadataService GetUIMetadataService(string dataXPath)
        {
            return this.defaultUIMetadataService;
        }

        /// <summary>
        /// Same pattern as GetUIMetadataService: the path is ignored by default, so every operation
        /// goes to the single injected operations service.
        /// </summary>
        protected virtual IDataOperationsService GetDataOperationsService(string dataXPath)
        {
            return this.defaultDataOperationsService;
        }

        /// <summary>
        /// Returns null when no operations service is found for the path.
        /// </summary>
        protected virtual IList<DataOperation> GetOperations(string dataXPath)
        {
            return this.GetDataOperationsService(dataXPath)?.GetOperations(dataXPath);
        }

        readonly object dispatcherUpdateLock = new object();
        DispatcherTimer dispatcherUpdateTimer;
        Action<bool> dispatcherUpdateAction;

        /// <summary>
        /// When no service is found, the result is null; StoreValues still runs with null values,
        /// which skips the form state and working context updates but still reaches the form state
        /// manager.
        /// </summary>
        private OperationResult ExecuteOperationImplementation(ExecuteOperationArgs args)
        {
            // reading the data retrieved after the operation

            OperationResult result = GetDataOperationsService(args.DataXPath)?.ExecuteOperation(args);

            StoreValues(result?.ResultValues);

            return result;
        }

        /// <summary>
        /// Executes the operation, showing the busy indicator when needed.
        /// </summary>
        /// Do not add a lock here.

        protected OperationResult ExecuteOperationWithBusyIndicator(ExecuteOperationArgs args)
        {
            // When the caller asks for the indicator up front, it is shown before the operation
            // starts rather than waiting for the long-operation callback.
            bool isBusyIndicator = args.GetParam<bool>("NeedsBusyIndicator");

            try
            {
                if (isBusyIndicator)
                    ShowBusyIndicator();

                // The service can call this action once it sees the operation running long. The
                // closure captures the local flag, so setting it to true makes the finally block
                // hide the indicator. For example, with NeedsBusyIndicator false, a first call
                // shows the indicator and sets the flag, a second call does nothing, and finally
                // hides it once.
                args.AddParam("LongOperationAction", new Action(() =>
                {
                    if (!isBusyIndicator)
                    {
                        this.ShowBusyIndicator();
                        isBusyIndicator = true;
                    }
                }));

                return ExecuteOperationImplementation(args);
            }
            finally
            {
                // Runs on exceptions too, so an indicator shown either up front or by the callback
                // is always hidden.
                if (isBusyIndicator)
                    HideBusyIndicator();
            }
        }

        /// <summary>
        /// A disposed view model returns a false result without calling any service. The locked
        /// path, with busy indicator and lastOperationResult, is taken only when the first element
        /// of the operation path equals that of the loaded record path. Any other path runs
        /// directly, unlocked and without the indicator.
        /// </summary>
        protected virtual OperationResult ExecuteOperation(ExecuteOperationArgs args)
        {
            if (this.IsDisposed)
                return Result.False(args);

            if (string.Equals(XPathExtensions.GetFirstElement(args.DataXPath), XPathExtensions.GetFirstElement(loadedDataXPath)))
            {
                // Reference comparison made before taking the lock; the data can be replaced while
                // waiting, so inside the lock args.Data and any DataForValidate entry are pointed
                // at the current working copy.
                var sameDataObject = args.Data != null && args.Data == loadedData;

                lock (lockOperation)
                {
                    if (sameDataObject)
                    {
                        // the data has changed since the operations were prepared
                        if (args.Data != loadedData)
                        {
                            args.Data = loadedData;

                            if (args.OperationParams.ContainsKey("DataForValidate"))
                                args.OperationParams["DataForValidate"] = loadedData;
                        }

                        // The new field value is written into the working copy before the
                        // operation runs. Because SetValueByXPath also clears the up-to-date flag,
                        // the IsRecordUpToDate parameter added next is false for every
                        // ValueChanged on the loaded record.
                        if (args.OperationName.Equals("ValueChanged"))
                        {
                            var eventParams = args.GetParam<ExecuteEventOperationParams>("EventParams");
                            if (!string.IsNullOrEmpty(eventParams?.FieldPath))
                                SetValueByXPath(loadedData, eventParams.FieldPath, eventParams.NewValue);
                        }

                        // The property is also false for a new record, whatever the raw flag says.
                        args.AddParam("IsRecordUpToDate", IsRecordUpToDate);
                    }

                    // The result is stored while still under the lock, so it matches the operation
                    // that just ran.
                    var result = ExecuteOperationWithBusyIndicator(args);
                    lastOperationResult = result;
                    return result;
                }
            }
            else
                return ExecuteOperationImplementation(args);
        }

        protected virtual void OnUserMessage(MessageEventArgs args)
        {
            this.UserMessage?.Invoke(this, args);
        }

        protected virtual void OnErrorOccured(MessageEventArgs args)
        {
            this.ErrorOccured?.Invoke(this, args);
        }

        protected void DoActivate()
        {
            Activate?.Invoke();
        }

        protected void DoBury()
        {
            Bury?.Invoke();
        }

        protected void DoMinimize()
        {
            Minimize?.Invoke();
        }

        /// <summary>
        /// With no argument, subscribers receive FormStateChange.None.
        /// </summary>
        protected void DoClose(FormStateChange state = FormStateChange.None)
        {
            Close?.Invoke(state);
        }

        protected void DoEndEdit()
        {
            EndEdit?.Invoke();
        }

        /// <summary>
        /// Acts only on UI operations that have a state and a state parameter name. A missing or
        /// non-bool current value counts as false, so the first toggle stores true, the next stores
        /// false, and so on; the value goes through StoreValues, so form state and working context
        /// see it too.
        /// </summary>
        private void DoToggleState(DataOperation operation)
        {
            if (operation is UIDataOperation uiOperation
                && uiOperation.HasState
                && !string.IsNullOrEmpty(uiOperation.StateParameterName))
            {
                var currentState = GetDictValue(uiOperation.StateParameterName) as bool? ?? false;

                StoreValues(new Dictionary<string, object>()
                {
                    { uiOperation.StateParameterName, !currentState }
                });
            }
        }

        protected void DoFinalizeLoadingContent(bool load,
                                                XPath focusedUIItemXPath = null)
        {
            FinalizeLoadingContent?.Invoke(load, focusedUIItemXPath);
        }
        #region IMetadataViewModel

        /// <summary>
        /// Reads Id under the loaded path as an int; a missing or non-int value leaves it unset. An
        /// unset or zero id falls back to loadedDataId, then to 0. For example, Id 12 gives 12; Id
        /// 0 with loadedDataId 57 gives 57; Id 0 with no loadedDataId gives 0.
        /// </summary>
        public int GetRecordId()
        {
            int? id = null;

            var idXPath = XPathExtensions.Join(loadedDataXPath, "Id");
            if (loadedData != null && dataToValuesService.HasValueByXPath(loadedData, idXPath))
            {
                var value = dataToValuesService.GetValueByXPath(loadedData, idXPath, typeof(int));
                if (value is int intValue)
                {
                    id = intValue;
                }
            }
            // when new record gets saved the data and metadata has no knowledge about this therefore
            // if the record is new return the temporary id which was set up when the record was saved
            // (which is the saved record id)
            return id.GetValueOrDefault() == 0 ? loadedDataId ?? 0 : id.Value;
        }

        public bool HasRecordId()
        {
            return loadedData != null && dataToValuesService.HasValueByXPath(loadedData, XPathExtensions.Join(loadedDataXPath, "Id"));
        }

        /// <summary>
        /// True only when an Id node exists and GetRecordId yields 0, so a record with Id 0 whose
        /// loadedDataId is set after saving no longer counts as new.
        /// </summary>
        public bool IsNewData()
        {
            return HasRecordId() && GetRecordId() == 0;
        }

        /// <summary>
        /// Null when there are no items or the first item is not a ComplexUIItem.
        /// </summary>
        public ComplexUIItem RootItem
        {
            get
            {
                if (UIItems.Count == 0)
                    return null;

                return UIItems[0] as ComplexUIItem;
            }
        }

        /// <summary>
        /// Returns an empty string until both items and data are present.
        /// </summary>
        public string HelpTopic
        {
            get
            {
                if (UIItems.Count == 0 || loadedData == null)
                    return "";

                return RootItem.HelpTopic;
            }
        }

        /// <summary>
        /// Falls back to a transparent color while no items have been built.
        /// </summary>
        public Object BackgroundColor
        {
            get
            {
                if (UIItems.Count > 0)
                    return RootItem.BackgroundColor;
                return Colors.Transparent;
            }
        }

        /// <summary>
        /// Empty while the control sits in the form cache; otherwise the title, with " *" appended
        /// in edit mode, e.g. "Nowy kontrahent *".
        /// </summary>
        public string HeaderInfo
        {
            get
            {
                string text = string.Empty;

                if (!isControlInCache)
                {
                    text = GetTitle();

                    if (IsEditMode)
                        text += " *";
                }

                return text;
            }
        }

        string CurrentSettingsKey;
        FormUserSettings CurrentUserSettings;
        bool isControlInCache;
        bool forceFullReload;
        List<PermissionData> permisionsData;
        List<CardIndexMenuOperation> contextMenuItems;

        /// <summary>
        /// Null and empty strings come back unchanged; otherwise only the first character is
        /// lowercased with the current culture, e.g. "Kontrahent" becomes "kontrahent".
        /// </summary>
        private static string LowercaseFirstLetter(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            return char.ToLower(input[0]) + input.Substring(1);
        }

        /// <summary>
        /// A record with an Id node and a resolved id of 0 gets "Nowy " plus the root name with its
        /// first letter lowercased; any other record gets the root name, or an empty string when it
        /// has none.
        /// </summary>
        private string GetTitle()
        {
            if (UIItems.Count == 0 || loadedData == null)
                return "";

            if (HasRecordId())
            {
                var id = GetRecordId();
                if (id == 0)
                    return $"Nowy {LowercaseFirstLetter(RootItem.VisibleName)}";
            }

            return RootItem.VisibleName ?? "";
        }
        #endregion

        #region IFormDataProvider

        const string _OperationNameSeparators = " ,";

        int refreshingValue_;

        /// <summary>
        /// Starts true and is passed to the form state manager on every StoreValues call.
        /// </summary>
        bool loadingData = true;

        /// <summary>
        /// True only when "CacheMode" is stored with the value true; the value is cast to bool, so
        /// a stored non-bool value throws an InvalidCastException.
        /// </summary>
        public bool CreatedForCache
        {
            get
            {
                object createCache;
                return _formStateDictionaryManager.TryGetValue("CacheMode", out createCache)
                    && (bool)createCache;
            }
        }

        public string LoadedDataXPath => loadedDataXPath;

        protected string LoadedDataName => XPathExtensions.NameWithoutIndex(loadedDataXPath);

        /// <summary>
        /// Assigning through the setter uses the SetLoadedData defaults, so it also resets the diff
        /// baseline and the original snapshot and marks the record up to date.
        /// </summary>
        protected object loadedData
        {
            get => loadedData_.Doc;
            set => SetLoadedData(value);
        }
        protected bool IsRecordUpToDate
        {
            get => isRecordUpToDate && !IsNewData();
            set => isRecordUpToDate = value;
        }

        /// <summary>
        /// Uses the raw flag rather than IsRecordUpToDate, so a new record that is marked up to
        /// date does not by itself need an update here.
        /// </summary>
        public virtual bool NeedsRecordUpdate =>
            IsRecordUpdatePlanned || !isRecordUpToDate;

        protected virtual bool UseLocalValidation
        {
            get => false;
        }

        /// <summary>
        /// XDocuments are deep-copied into the baselines so later edits to the working copy do not
        /// change them; other data objects are assigned as they are. Without replaceOrginalData,
        /// only the working copy changes. A load that is not up to date clears the baseline, so the
        /// next GetData sends full data. An auto update refreshes the baseline but keeps the
        /// original snapshot.
        /// </summary>
        private void SetLoadedData(object data,
                                   bool replaceOrginalData = true,
                                   bool isUpToDate = true,
                                   bool isAutoUpdate = false)
        {
            loadedData_.Assign(data);

            if (replaceOrginalData)
            {
                if (isUpToDate)
                {
                    storedData_.Assign(data is XDocument document ? new XDocument(document) : data);
                }
                else
                {
                    storedData_.Clear();
                }

                if (!isAutoUpdate && isUpToDate)
                {
                    originalLoadedData_.Assign(data is XDocument document ? new XDocument(document) : data);
                }
            }

            IsRecordUpToDate = isUpToDate;
        }

        /// <summary>
        /// Any write through here marks the record as not up to date, which changes the
        /// IsRecordUpToDate value sent with the next operation.
        /// </summary>
        private void SetValueByXPath(object xmlData, string xPath, object value)
        {
            dataToValuesService.SetValueByXPath(xmlData, xPath, value);
            IsRecordUpToDate = false;
        }

        /// <summary>
        /// An empty baseline forces FullData. The selected elements are split on commas without
        /// trimming, so "A, B" gives "A" and " B". ChangesData returns only the changed elements
        /// and attributes of the root, wrapped in a new document. ModificationData returns a
        /// document that carries change statuses. Both tag their root with a DataTransferMode
        /// attribute, and any other mode returns null.
        /// </summary>
        private object GetData(DataTransferMode mode, string selectedDataElements)
        {
            if (storedData_.IsEmpty())
                mode = DataTransferMode.FullData;

            string[] selectedXmlElements = selectedDataElements?.Split(',');

            var comparer = XElementComparerFactory.CreateComparerForUpdate();

            switch (mode)
            {
                case DataTransferMode.FullData:
                    return loadedData;

                case DataTransferMode.ChangesData:
                    XElement xmlElement = comparer.GetXmlWithChangedOnlyAndAttribs(loadedData_.Doc.Root,
                                                                        storedData_.Doc.Root,
                                                                        selectedXmlElements);

                    xmlElement.SetAttributeValue("DataTransferMode", mode);
                    return new XDocument(xmlElement);

                case DataTransferMode.ModificationData:
                    XDocument xmlDocument = comparer.CreateXmlWithChangeStatus(loadedData_.Doc,
                                                               storedData_.Doc,
                                                               selectedXmlElements);

                    xmlDocument.Root.SetAttributeValue("DataTransferMode", mode);
                    return xmlDocument;
            }

            return null;
        }

        /// <summary>
        /// A null operation means full data and no element selection.
        /// </summary>
        private object GetData(DataOperation dataOperation)
        {
            return GetData(dataOperation?.DataTransferMode ?? DataTransferMode.FullData,
                           dataOperation?.SelectedDataElements);
        }

        /// <summary>
        /// Looks up the named operation on the loaded record path, so the transfer mode and
        /// selected elements come from that operation's definition.
        /// </summary>
        protected object GetData4Operation(string dataOperationName)
        {
            return GetData(GetDataOperation(loadedDataXPath, dataOperationName));
        }

        protected XDocument xUIMetadata
        {
            get => uiMetadata_.Doc;
            set => uiMetadata_.Assign(value);
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool LoadingData
        {
            get => loadingData;
            set
            {
                loadingData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing once disposed. Null values skip the form state and working context updates
        /// but still reach the manager, so a clear request is still passed on.
        /// </summary>
        protected virtual void StoreValues(Dictionary<string, object> values, bool clear = false)
        {
            if (IsDisposed)
                return;

            if (values != null)
            {
                UpdateFormState(values);
                UpdateWorkingContext(values);
            }

            _formStateDictionaryManager.StoreValues(values, LoadingData, clear);
        }
        #endregion

        #region ICommandExecutor

        object mainPropertyChangedEventArgs;

        bool executingValueChangedOperation;

        /// <summary>
        /// Returns the manager registered in the constructor through calculatingConditionsManagers.
        /// </summary>
        public Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers.CommandsManager CommandsManager
        {
            get
            {
                return calculatingConditionsManagers.Get<Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers.CommandsManager>();
            }
        }

        public Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers.AttributeModificationManager AttributeModificationManager
        {
            get
            {
                return calculatingConditionsManagers.Get<Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers.AttributeModificationManager>();
            }
        }

        public Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers.ExpressionsManager ExpressionsManager
        {
            get
            {
                return calculatingConditionsManagers.Get<Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers.ExpressionsManager>();
            }
        }

        public IEnumValueProvider EnumValueProvider
        {
            get
            {
                return enumValueProvider;
            }
        }

        #endregion

        #region IListNavigationClient

        IListNavigationServer listNavigationServer;

        #endregion

        #region ILinkServer, ILinkClient

        int closingFrameLock_;
        int clientLinkOperationLock_;
        ILinkServerProxy control_;


        int serverLinkUseLock_;
        int serverLinkCloseLock_;
        #endregion

        #region IFormCache

        MemoryCache formCache;
        CacheItemPolicy formCacheItemPolicy;

        #endregion

        // CardIndexMenuOperations in current scope
        public List<CardIndexMenuOperation> KeyboardShortsuts { get; set; } = new List<CardIndexMenuOperation>();

        // CardIndexMenuOperations in whole scope of the rendered card
        List<CardIndexMenuOperation> contextMenuItemsAll = new List<CardIndexMenuOperation>();

        // When the operation exits only the data component must be preserved,
        // in this case the current FrameClosingMode for framehosts is freezeall,
        // in this case we set the frame closing mode here which delegates 
        // the change to the proper framehost. After the operation 
        // the framehost is set back to exit frame.
        public FrameClosingMode Server_ClosingMode { get; set; } = FrameClosingMode.ExitFrame;

        /// <summary>
        /// Both maps start empty with each view model and are keyed by string.
        /// </summary>
        Dictionary<string, IServerModeQueryableSource> serverModeQueryableSources = new Dictionary<string, IServerModeQueryableSource>();

        Dictionary<string, ServerModePreloadedSource>serverModePreloadedSources = new Dictionary<string, ServerModePreloadedSource>();
    }
}
