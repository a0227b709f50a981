/*
 * Carries out the view model's disposal, frame closing, error reporting and several interface
 * contracts: client and server link handling, value lookup by XPath or dotted name, changes to UI
 * metadata attributes, data operations, a per-instance memory cache, a busy indicator and delayed
 * updates while editing. Operations go from UI items, continuations or names through
 * CanExecuteOperation to the data operations service, and HandleOperationResult or HandleException
 * turn the outcome into log entries and error or user-message events. The link methods share
 * counter-backed locks with ClosingFrameLock, so once a frame starts closing, later link calls
 * skip their guarded work. Updates during editing either run at once or wait on a DispatcherTimer,
 * and RunUpdateDispatcher can run a waiting update early.
 */
using DevExpress.Xpf.Core;
using Sage.PL.App.Interfaces;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.App.Interfaces.Events;
using Sage.PL.App.Interfaces.Links;
using Sage.PL.App.Interfaces.Links.Events;
using Sage.PL.App.Interfaces.Lists;
using Sage.PL.App.Interfaces.Services;
using Sage.PL.Common.Application;
using Sage.PL.Common.Controls.Extensions;
using Sage.PL.Common.DataStructures;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Interfaces;
using Sage.PL.Common.Metadata.API.Metadata;
using Sage.PL.Common.Metadata.API.Prepro;
using Sage.PL.Common.Metadata.API.UIMetadata;
using Sage.PL.Common.Metadata.ApplicationLayer.Infrastructure.DataCache;
using Sage.PL.Common.Metadata.ApplicationLayer.Interfaces;
using Sage.PL.Common.Metadata.ApplicationLayer.Server;
using Sage.PL.Common.Metadata.ApplicationLayer.XPathDataUI;
using Sage.PL.Common.Metadata.Infrastructure.ManagementManager;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Adapter;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Api.Btn;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Api.UserSettings;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Data;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Mappers;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Services;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Services.FilterParameterService;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Settings;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.View;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.WorkingContexts;
using Sage.PL.Common.Navigation.Interfaces;
using Sage.PL.Common.Tools;
using Sage.PL.Common.Tools.GUID;
using Sage.PL.Common.Tools.Logger;
using Sage.PL.Common.Wpf.ViewModel;
using Symfonia.Common.Wpf;
using Sage.PL.Common.Platform.Scripting.CodeIntellisense.Completion;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Linq;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
  public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
  {
    /// <summary>
    /// Usuwa zasoby
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
      // A second Dispose call does nothing; base.Dispose runs first, and managed members are
      // released only when disposing is true.
      if (!IsDisposed)
      {
        base.Dispose(disposing);
        if (disposing)
        {
          ListNavigationServer = null;
          // Set before ClearAll, so the UI item changes made while clearing run with notifications
          // suppressed.
          UIItems.SuppressNotifications = true;
          ClearAll();
          KeyboardShortsuts?.Clear();
          KeyboardShortsuts = null;
          contextMenuItemsAll?.Clear();
          contextMenuItems = null;
          // The anonymous link and the working context are disposed and set to null, so any later
          // access finds null rather than a disposed object.
          if (anonymousLink != null)
          {
            anonymousLink.Dispose();
            anonymousLink = null;
          }
          if (workingContext != null)
          {
            workingContext.Dispose();
            workingContext = null;
          }
        }
      }
    }




    /// <summary>
    /// Without a root item this returns true, so the close question is shown by default.
    /// </summary>
    public bool ShowQuestionOnClose
    {
      get { return RootItem?.ShowQuestionOnClose ?? true; }
    }

    /// <summary>
    /// Runs the command of the first button named "Update", wrapping the parameter in a
    /// CardIndexCommandParam; with no such button nothing happens.
    /// </summary>
    public virtual void ExecuteUpdate(object parameter)
    {
      ButtonItem itemUpdate = ButtonItemsAll.FirstOrDefault(x => x.Name == "Update");
      itemUpdate?.Command.Execute(new CardIndexCommandParam()
      {
        Parameter = parameter
      });
    }

    /// <summary>
    /// The "Undo" button's command comes first. Without that button only a Dictionary parameter is
    /// handled: an "IsUnderClosing" key just leaves edit mode, and any other dictionary sends an
    /// "Undo" operation for the loaded data path. A parameter that is not a dictionary does
    /// nothing.
    /// </summary>
    public virtual void ExecuteCancel(object parameter)
    {
      ButtonItem itemUndo = ButtonItemsAll.FirstOrDefault(x => x.Name == "Undo");
      if (itemUndo != null)
      {
        itemUndo.Command.Execute(new CardIndexCommandParam()
        {
          Parameter = parameter
        });
      }
      else
      {
        Dictionary<string, object> dict = parameter as Dictionary<string, object>;
        if (dict != null)
        {
          if (dict.ContainsKey("IsUnderClosing"))
          {
            // SetUIEditMode(false) runs inside an UpdateManagerScope over
            // calculatingConditionsManagers, and the using block closes the scope even if the call
            // throws.
            using (new UpdateManagerScope(calculatingConditionsManagers, false, false))
            {
              SetUIEditMode(false);
            }
          }
          else
          {
            IDataOperations srv = GetDataOperationsService(loadedDataXPath);
            // Undo is sent only when a service exists for the loaded data path and that path is
            // not empty; the caller's dictionary is extended with the "Undo" operation parameters.
            if (srv != null && !string.IsNullOrEmpty(loadedDataXPath))
            {
              dict = GetOperationParams("Undo", dict);
              ExecuteOperationArgs args = new ExecuteOperationArgs(loadedDataXPath, "Undo", null, dict);
              ExecuteOperation(args);
            }
          }
        }
      }
    }


    /// <summary>
    /// Each message is logged at its own severity, with the operation name and XPath appended, and
    /// then all texts are joined by newlines. With throwException an error result throws that text.
    /// Otherwise, when withShowingMessage is set, an error raises ErrorOccured and anything else
    /// raises a user message. A result with no messages does nothing, even when IsError is set.
    /// </summary>
    protected void HandleOperationResult(OperationResult result, bool throwException = false, bool withShowingMessage = true)
    {
      if (result?.Messages?.Count > 0)
      {
        foreach (var item in result.Messages)
        {
          var txt = item.Message + ", OperationName="
            + result.OperationArgs.OperationName + ", XPath=" + item.XPath;
          switch (item.Severity)
          {
            case MessageSeverity.Warning:
              traceLogger.LogWarning(txt);
              break;
            case MessageSeverity.Error:
              traceLogger.LogError(txt);
              break;
            default:
              traceLogger.LogInfo(txt);
              break;
          }
        }
        string msg = result == null ? "Pusty rezultat" : string.Join("\n",
          result.Messages.Select(x => x.Message));

        if (throwException)
        {
          if (result == null || result.IsError)
          {
            throw new Exception(msg);
          }
        }
        else if (withShowingMessage)
        {
          if (result == null || result.IsError)
          {
            OnErrorOccured(new MessageEventArgs(msg, MessageType.Error));
          }
          else
          {
            // A non-error result with messages is shown as Exclamation only when it is flagged as
            // a warning. Otherwise it is shown with the Information type.
            OnUserMessage(new MessageEventArgs(msg, result.IsWarning ? MessageType.Exclamation : MessageType.Information));
          }
        }
      }
    }


    private void HandleExceptionFromTask(Task task)
    {
      // The continuation runs only when the task faulted, on uiTaskScheduler, so the error event
      // is raised on that scheduler with the task's AggregateException.
      task.ContinueWith(t => { HandleException(t.Exception, false); }
      , CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, uiTaskScheduler);
    }


    /// <summary>
    /// The trace log always gets the full text with call stacks. Unless silenceMode is set, the
    /// user gets only the message texts, and a SqlException whose Number equals
    /// dedlockSqlExceptionNumber gets a fixed text instead.
    /// </summary>
    protected void HandleException(Exception ex, bool silenceMode = false)
    {
      traceLogger.LogError(GetExceptionMessage(ex, true));
      if (!silenceMode)
      {
        string userMessage = GetExceptionMessage(ex, false);
        if (ex is System.Data.SqlClient.SqlException sqlException && sqlException.Number == dedlockSqlExceptionNumber)
        {
          userMessage = "Wystąpiło zakleszczenie danych w bazie i dane mogły nie zostać zapisane. Proszę sprawdzić kompletność danych.";
        }
        OnErrorOccured(new MessageEventArgs(userMessage, MessageType.Error));
      }
    }

    /// <summary>
    /// Recurses down the InnerException chain and appends one line for each level, outermost first;
    /// an exception with one inner exception gives two lines.
    /// </summary>
    protected string GetExceptionMessage(Exception ex, bool withCallstack)
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendLine(withCallstack ? ex.ToString() : ex.Message);
      if (ex.InnerException != null)
      {
        sb.AppendLine(GetExceptionMessage(ex.InnerException, withCallstack));
      }
      return sb.ToString();
    }


    #region IClosingFrame Members

    /// <summary>
    /// The lock is set before base.ClosingFrame, so a repeated or reentrant call returns at once.
    /// Both links are then ended while ClosingFrameLock is true, so each proxy is told that the
    /// frame is closing, and the locks are cleared last.
    /// </summary>
    public override void ClosingFrame()
    {
      if (!ClosingFrameLock)
      {
        ClosingFrameLock = true;
        base.ClosingFrame();

        Server_EndLink();
        Client_EndLink();

        ClearLocks();
      }
    }

    /// <summary>
    /// True while the counter is above zero or the frame is reverting. The setter only increments
    /// on true, and assigning false changes nothing, so this code never releases the lock.
    /// </summary>
    public bool ClosingFrameLock
    {
      get
      {
        return (0 < closingFrameLock_ || IsRevertingFrame);
      }
      set
      {
        if (value) closingFrameLock_++;
      }
    }

    #endregion




    #region Client link Members

    #region Properties


    /// <summary>
    /// Guid.Empty when no client link is set, so it matches no real link id.
    /// </summary>
    private Guid ClientLinkId
    {
      get
      {
        return ClientLink?.GetLinkId() ?? Guid.Empty;
      }
    }

    private LinkType ClientLinkType
    {
      get
      {
        return ClientLink?.GetLinkType() ?? LinkType.Undefined;
      }
    }

    /// <summary>
    /// Replies only for an Item-type client link whose id the ping accepts for this instance; the
    /// reply carries the same link id with the flag set to true and is published within the module
    /// only.
    /// </summary>
    private void OnPingLinkData(PingLinkDataEvent ping)
    {
      var clientLinkId = ClientLinkId;
      var clientLinkType = ClientLinkType;

      if (ping != null && ping.AcceptQuery(this, clientLinkId) && LinkType.Item == clientLinkType)
      {
        SignalManager?.Publish(new PingLinkDataEvent(this, clientLinkId, true), EventPubSubScope.ModuleOnly);
      }
    }

    /// <summary>
    /// Pushed data is applied only when its LinkId matches the current client link and that link is
    /// of Item type. StickyFocusMode stays on while it is applied and is reset even if applying
    /// throws.
    /// </summary>
    private void OnPushLinkData(PushLinkDataEvent data)
    {
      var clientLinkId = ClientLinkId;
      var clientLinkType = ClientLinkType;

      if (data != null && data.LinkId == clientLinkId && LinkType.Item == clientLinkType)
      {
        try
        {
          StickyFocusMode = true;
          Client_UseLink(data.Data);
        }
        finally
        {
          StickyFocusMode = false;
        }
      }
    }

    private ILinkClientProxy ClientLink { get; set; }
    private Action<UseLinkData> UseLinkAction { get; set; }
    /// <summary>
    /// The flag is backed by a counter: each true increments and each false decrements, never below
    /// zero. Nested pairs keep it set until the outermost one releases; after two sets and one
    /// release the count is 1 and the flag is still true.
    /// </summary>
    private bool ClientLinkOperationLock
    {
      get
      {
        return (0 != clientLinkOperationLock_);
      }
      set
      {
        if (value) clientLinkOperationLock_++;
        else if (0 < clientLinkOperationLock_) clientLinkOperationLock_--;
      }
    }
    /// <summary>
    /// Client link work runs only while the frame is not closing and no other client link operation
    /// is in progress.
    /// </summary>
    private bool ClientLinkOperationEnabled
    {
      get
      {
        return !ClosingFrameLock && !ClientLinkOperationLock;
      }
    }

    #endregion

    #region Implementacja ILinkClient

    /// <summary>
    /// The operation lock is held while the old link ends, so any Client_CloseLink or
    /// Client_UseLink call made during that time skips its guarded part; the new proxy is stored
    /// afterwards.
    /// </summary>
    public void Client_SetLink(ILinkClientProxy control)
    {
      try
      {
        ClientLinkOperationLock = true;
        Client_EndLink();
        ClientLink = control;
      }
      finally
      {
        ClientLinkOperationLock = false;
      }
    }

    /// <summary>
    /// The action and proxy are always dropped; the frame is activated only when requested and no
    /// close or link operation is running.
    /// </summary>
    public void Client_CloseLink(bool activateFrame)
    {
      UseLinkAction = null;
      ClientLink = null;
      if (ClientLinkOperationEnabled && activateFrame) DoActivate();
    }

    /// <summary>
    /// The lock is held around the action, so a Client_UseLink call made from inside the action is
    /// ignored.
    /// </summary>
    public void Client_UseLink(UseLinkData data)
    {
      if (ClientLinkOperationEnabled)
      {
        try
        {
          ClientLinkOperationLock = true;
          if (UseLinkAction != null) UseLinkAction(data);
        }
        finally
        {
          ClientLinkOperationLock = false;
        }
      }
    }

    public void Client_SetUseAction(Action<UseLinkData> action)
    {
      UseLinkAction = action;
    }

    #endregion

    /// <summary>
    /// Passes ClosingFrameLock, telling the proxy whether the link ends because the frame is
    /// closing.
    /// </summary>
    private void Client_EndLink()
    {
      if (ClientLink != null) ClientLink.EndLink(ClosingFrameLock);
    }

    #endregion






    #region Server link Members

    #region Properties

    public bool Server_Connected
    {
      get { return (ServerLink != null); }
    }

    /// <summary>
    /// Each assignment also tells calculatingConditionsManagers whether a server link exists.
    /// </summary>
    private ILinkServerProxy ServerLink
    {
      get { return control_; }
      set
      {
        control_ = value;
        calculatingConditionsManagers.SetLinkStatus(control_ != null);
      }
    }
    /// <summary>
    /// Uses the same counter scheme as ClientLinkOperationLock.
    /// </summary>
    private bool ServerLinkUseLock
    {
      get
      {
        return (0 != serverLinkUseLock_);
      }
      set
      {
        if (value) serverLinkUseLock_++;
        else if (0 < serverLinkUseLock_) serverLinkUseLock_--;
      }
    }
    private bool ServerLinkCloseLock
    {
      get
      {
        return (0 != serverLinkCloseLock_);
      }
      set
      {
        if (value) serverLinkCloseLock_++;
        else if (0 < serverLinkCloseLock_) serverLinkCloseLock_--;
      }
    }
    private bool ServerLinkCloseEnabled
    {
      get
      {
        return !ClosingFrameLock && !ServerLinkCloseLock;
      }
    }
    /// <summary>
    /// Using the server link requires that the frame is not closing, no use is in progress, the
    /// form is not in edit mode and a link is connected.
    /// </summary>
    private bool ServerLinkUseEnabled
    {
      get
      {
        return !ClosingFrameLock && !ServerLinkUseLock && !IsEditMode && ServerLink != null;
      }
    }

    #endregion

    #region Implementacja ILinkServer

    /// <summary>
    /// The close lock is held while the old link ends, so a Server_CloseLink called during that
    /// time clears the link without burying, minimizing or closing the frame.
    /// </summary>
    public void Server_SetLink(ILinkServerProxy control)
    {
      try
      {
        ServerLinkCloseLock = true;
        Server_EndLink();
        ServerLink = control;
      }
      finally
      {
        ServerLinkCloseLock = false;
      }
    }

    /// <summary>
    /// The link is cleared first in every case. The frame action depends on Server_ClosingMode and
    /// runs only when closing is enabled; in Close mode the frame is closed only when closeFrame is
    /// true and is buried otherwise.
    /// </summary>
    public void Server_CloseLink(bool closeFrame)
    {
      ServerLink = null;
      if (ServerLinkCloseEnabled)
      {
        switch (Server_ClosingMode)
        {
          case FrameClosingMode.Undefined: break;
          case FrameClosingMode.Bury: DoBury(); break;
          case FrameClosingMode.Minimize: DoMinimize(); break;
          case FrameClosingMode.Close:
            if (closeFrame) DoClose(API.Interfaces.FormStateChange.Closed);
            else DoBury();
            break;
        }
      }
    }

    /// <summary>
    /// Uses recordId, or the current record id when none is given, and an id of 0 sends nothing.
    /// Item links receive the id together with a one-element id list, Selector and Container links
    /// receive only the id, and any other type ends the link. When the id is 0 the finally block
    /// still releases the lock; this changes nothing, because ServerLinkUseEnabled required the
    /// counter to be zero on entry and it never drops below zero.
    /// </summary>
    private void Server_UseLink(int? recordId = null)
    {
      if (ServerLinkUseEnabled)
      {
        try
        {
          int id = recordId ?? GetRecordId();
          if (id != 0)
          {
            ServerLinkUseLock = true;
            switch (ServerLink.GetLinkType())
            {
              case LinkType.Item:
                ServerLink.UseLink(new UseLinkData(id, new List<int>() { id }));
                break;
              case LinkType.Selector:
              case LinkType.Container:
                ServerLink.UseLink(new UseLinkData(id));
                break;
              default:
                Server_EndLink();
                break;
            }
          }
        }
        finally
        {
          ServerLinkUseLock = false;
        }
      }
    }

    public void Server_PushData(UseLinkData data)
    {
    }

    public void Server_PushData()
    {
    }

    #endregion

    /// <summary>
    /// Passes ClosingFrameLock so the proxy knows whether the frame is closing.
    /// </summary>
    private void Server_EndLink()
    {
      if (ServerLink != null) ServerLink.EndLink(ClosingFrameLock);
    }

    #endregion




    #region Implementacja IFormDataProvider
    bool IFormDataProvider.IsCacheMode
    {
      get { return isControlInCache; }
    }


    string IFormDataProvider.DataName
    {
      get { return loadedDataXPath; }
    }


    ComplexUIItem IFormDataProvider.RootUIItem
    {
      get { return RootItem; }
    }

    bool IFormDataProvider.IsNewData
    {
      get { return IsNewData(); }
    }

    bool IFormDataProvider.IsEditMode
    {
      get { return IsEditMode; }
    }


    string IFormDataProvider.ModuleCode
    {
      get { return applicationInfo?.ModuleCode; }
    }

    /// <summary>
    /// Metadata is looked up on the path with element indexes removed, while the value is read with
    /// the full indexed path; a node that is not SimpleDataMetadata gives a null type.
    /// </summary>
    public object GetValueByXPath(string xPath)
    {
      SimpleDataMetadata metadata = loadedDataMetadata.FindByXPath(xPath.RemoveElementIndexes()) as SimpleDataMetadata;
      return dataToValuesService.GetValueByXPath(loadedData, xPath, metadata?.Type);
    }

    /// <summary>
    /// With includeUI the change goes through UpdateUIItemsWithChangedData as a one-entry
    /// dictionary; otherwise only the loaded data is written.
    /// </summary>
    public void SetValueByXPath(string xPath, object value, bool includeUI)
    {
      if (includeUI)
      {
        var dict = new Dictionary<string, object>() { { xPath, value } };
        UpdateUIItemsWithChangedData(dict, false);
      }
      else
      {
        dataToValuesService.SetValueByXPath(loadedData, xPath, value);
      }
    }
    public string NameSeparator
    {
      get { return "."; }
    }

    public object GetValueByName(string name)
    {
      return GetValueByXPath(GetXPathByName(name));
    }

    public Type GetTypeByName(string name)
    {
      var metadata = loadedDataMetadata.FindByXPath(GetXPathByName(name).RemoveElementIndexes()) as SimpleDataMetadata;
      // Returns null when the name resolves to no simple metadata node.
      return metadata?.Type.MakeNullable(true);
    }

    /// <summary>
    /// NameSeparator dots are replaced with the XPath separator and the path is rooted. Unless the
    /// result equals the loaded data path or lies below it, the loaded data path is put in front,
    /// so a relative name such as "A.B" resolves under the loaded data.
    /// </summary>
    private string GetXPathByName(string name)
    {
      var xPath = XPathExtensions.JoinWithRoot(name.Replace(NameSeparator, XPathExtensions.Separator));
      if (xPath != loadedDataXPath && !xPath.StartsWith(loadedDataXPath + XPathExtensions.Separator)) xPath = XPathExtensions.JoinWithRoot(loadedDataXPath, xPath);
      return xPath;
    }

    /// <summary>
    /// Unknown names and a missing permission list both give false.
    /// </summary>
    public bool IsPermission(string name)
    {
      return GetPermission(name)?.Access ?? false;
    }

    public PermissionData GetPermission(string name)
    {
      // Returns the first entry whose Id matches, ignoring case, or null when there is none.
      return permisionsData?.FirstOrDefault(x => string.Equals(x.Id, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns an empty string for an empty name or a miss. A leading "!" is removed and turns on
    /// evaluation: on a miss, a GetPropertyValue operation runs for the name and the dictionary is
    /// checked once more. For example, "!Total" looks up "Total" and, if it is absent, asks the
    /// data service for it.
    /// </summary>
    public object GetDictValue(string name)
    {
      if (string.IsNullOrEmpty(name)) return string.Empty;

      bool eval = false;
      if (name.StartsWith("!"))
      {
        name = name.Substring(1);
        eval = true;
      }

      object res;
      if (_formStateDictionaryManager.TryGetValue(name, out res)) return res;

      if (eval)
      {
        Dictionary<string, object> param = GetOperationParams("GetPropertyValue", new Dictionary<string, object>() { { "PropertyName", name } });
        ExecuteOperationArgs args = new ExecuteOperationArgs(loadedDataXPath, "GetPropertyValue", loadedData, param);
        if (!ExecuteOperation(args).IsError)
        {
          // sprawdz w slowniku raz jeszcze
          if (_formStateDictionaryManager.TryGetValue(name, out res)) return res;
        }
      }

      return string.Empty;
    }

    public object GetWorkParameterValue(string parameterId)
    {
      return workParametersService.GetWorkParameterValue(parameterId);
    }

    /// <summary>
    /// Function names are matched exactly and with case; an unknown function returns null.
    /// </summary>
    public object InvokeDataFunction(string function, string parameter)
    {
      if (function.Equals("$Permission"))
      {
        return IsPermission(parameter);
      }
      else if (function.Equals("$WorkParameter"))
      {
        return GetWorkParameterValue(parameter);
      }
      else if (function.Equals("$Dictionary"))
      {
        return GetDictValue(parameter);
      }

      return null;
    }

    /// <summary>
    /// Unknown names return false and leave value as null.
    /// </summary>
    public bool TryGetVariableValue(string name, out object value)
    {
      value = null;
      switch (name)
      {
        //: edycja rekordu
        case "$IsEdited":
          value = IsEditMode;
          break;

        //: nowy rekord
        case "$IsNew":
          value = IsNewData();
          break;
        //: kod aplikacji
        case "$ModuleCode":
          {
            value = applicationInfo?.ModuleCode;
            break;
          }
        default:
          return false;
      }
      return true;
    }
    #endregion



    #region Implementacja IAttributeModificationSubscriber

    /// <summary>
    /// When the key changes, settings are saved under the old key, the key is replaced, and
    /// settings are restored under the new key; saving and restoring are skipped while LoadingData
    /// is set. This always returns true, even when the key is unchanged.
    /// </summary>
    bool ModifyAttribute_SettingsKeyName(object value)
    {
      var newValue = value?.ToString();
      if (!string.Equals(RootItem.SettingsKeyName, newValue))
      {
        // nowy kontekst - zapisanie wszystkich zmian
        if (!LoadingData) SaveUserSettings();

        // ustawienie nowego kontekstu
        RootItem.SettingsKeyName = newValue;

        // wczytanie nowego kontekstu
        if (!LoadingData) RestoreUserSettings();
      }
      return true;
    }

    bool ModifyAttribute_HelpTopic(object value)
    {
      OnPropertyChanged("HelpTopic");
      return true;
    }

    bool ModifyAttribute_HeaderInfo(object value)
    {
      RootItem.VisibleName = value?.ToString();
      OnPropertyChanged("HeaderInfo");
      return true;
    }


    public bool CanModifyAttribute(Dictionary<string, object> parameters)
    {
      return true;
    }

    /// <summary>
    /// Works only when parameters holds a UIItem under "Source". The XML element at its XPathUI
    /// gets the attribute, the metadata change is accepted, and the refreshed UI metadata is
    /// written back into parameters["UIMetadata"]. After that, only the root item maps three
    /// attributes to handlers that return true; every other case returns false, even after the XML
    /// changed.
    /// </summary>
    public bool ModifyAttribute(string attribute, object value, Dictionary<string, object> parameters)
    {
      object source;
      if (parameters.TryGetValue("Source", out source) && source is UIItem uiItem)
      {
        //zmiana atrybutów xml
        try
        {
          var element = xUIMetadata.GetElement(uiItem.XPathUI);
          if (element != null)
          {
            element.SetAttributeValue(attribute, value);
            uiMetadata_.AcceptChanges(false);
            parameters["UIMetadata"] = GetUIMetadata(uiItem.XPathUI);
          }
        }
        catch (Exception)
        {
        }

        //zmiana istniejących właściwości UIItem
        if (ReferenceEquals(uiItem, RootItem))
        {
          if (string.Equals(attribute, "SettingsKeyName"))
            return ModifyAttribute_SettingsKeyName(value);
          else if (string.Equals(attribute, "HelpTopic"))
            return ModifyAttribute_HelpTopic(value);
          else if (string.Equals(attribute, "VisibleName"))
            return ModifyAttribute_HeaderInfo(value);
        }
      }
      return false;
    }

    #endregion








    #region Implementacja ICommandExecutor
    /// <summary>
    /// The arguments carry the loaded data and parameters built from the item and the operation
    /// tags; any exception is logged without a user message and the result is false.
    /// </summary>
    public bool CanExecuteOperation(UIItem uiItem, DataOperation operation)
    {
      try
      {
        Dictionary<string, object> operParams = GetOperationParams(operation.OperationName, uiItem, operation.Tags);
        var args = new ExecuteOperationArgs(operation.DataXPath, operation.OperationName, loadedData, operParams);
        return CanExecuteOperation(args);
      }
      catch (Exception ex) { HandleException(ex, true); }

      return false;
    }

    public void ExecuteOperation(UIItem uiItem, DataOperation operation)
    {
      OperationCommandExecuted(uiItem, operation, null);
    }

    /// <summary>
    /// Resolves the first UI item at the continuation's data path and returns false when there is
    /// none or the operation is not allowed. A link type, when given, is copied both as an enum and
    /// as its string.
    /// </summary>
    public bool ExecuteOperation(Continuation continuation)
    {
      var item = GetUIItemsByXPath(continuation.DataXPath).FirstOrDefault();
      if (item != null)
      {
        var operation = new DataOperation(item.XPath, continuation.OperationName, continuation.Tags);
        if (continuation.LinkType.HasValue)
        {
          operation.LinkType = continuation.LinkType.Value;
          operation.LinkTypeString = continuation.LinkType.Value.ToString();
        }
        if (CanExecuteOperation(item, operation))
        {
          ExecuteOperation(item, operation);
          return true;
        }
      }
      return false;
    }

    public bool ExecuteOperation(UIItem uiItem, string operationName, object tags = null)
    {
      var operation = new DataOperation(uiItem.XPath, operationName, tags);
      if (CanExecuteOperation(uiItem, operation))
      {
        ExecuteOperation(uiItem, operation);
        return true;
      }
      return false;
    }

    /// <summary>
    /// A null path means the loaded data path, and no UI item is passed.
    /// </summary>
    public bool ExecuteOperation(string operationName, string dataXPath = null, object tags = null)
    {
      dataXPath = dataXPath ?? loadedDataXPath;
      var operation = new DataOperation(dataXPath, operationName, tags);
      if (CanExecuteOperation(null, operation))
      {
        ExecuteOperation(null, operation);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Allowed only when the operation is available for the path. The result data may be a
    /// CanExecuteOperationResultData or a boxed bool; any other data, or a null result, gives
    /// false.
    /// </summary>
    public bool CanExecuteOperation(ExecuteOperationArgs args)
    {
      if (IsDataOperationAvailable(args.DataXPath, args.OperationName))
      {
        var service = GetDataOperationsService(args.DataXPath);
        var result = service.CanExecuteOperation(args);
        if (result != null)
        {
          var canExecuteData = result.ResultData as CanExecuteOperationResultData;
          if (canExecuteData != null) return canExecuteData.Result;

          var canExecute = result.ResultData as bool?;
          if (canExecute != null) return canExecute.Value;
        }
      }
      return false;
    }

    public OperationResult ExecuteOperation(ExecuteOperationArgs args, bool errorHandling)
    {
      try
      {
        // A null return means either the operation was not allowed or it threw. An exception is
        // logged, and shown to the user only when errorHandling is set.
        if (!CanExecuteOperation(args))
          return null;

        var res = ExecuteOperationImplementation(args);
        if (errorHandling)
        {
          // Result messages are logged and shown only when errorHandling is set; otherwise the
          // caller gets the raw result.
          HandleOperationResult(res);
        }
        return res;
      }
      catch (Exception ex)
      {
        HandleException(ex, !errorHandling);
        return null;
      }
    }


    /// <summary>
    /// Uses the loaded data path, the data that GetData4Operation picks for this operation and the
    /// current edit mode.
    /// </summary>
    public ExecuteOperationArgs CreateExecuteOperationArgs(string operationName, UIItem uiItem, Dictionary<string, object> inputParams)
    {
      var operationParams = GetOperationParams(operationName, uiItem, null, inputParams, IsEditMode);
      return new ExecuteOperationArgs(loadedDataXPath, operationName, GetData4Operation(operationName), operationParams);
    }
    #endregion



    #region Form chache
    /// <summary>
    /// Created lazily on first use, with LoadedDataName appended to the cache name.
    /// </summary>
    private MemoryCache FormCache
    {
      get
      {
        if (formCache == null)
        {
          formCache = new MemoryCache("RendererControlViewModel" + LoadedDataName);
        }
        return formCache;
      }
    }

    /// <summary>
    /// With a one-hour sliding expiration, an entry stays as long as it is read or written at least
    /// once an hour.
    /// </summary>
    private CacheItemPolicy FormCacheItemPolicy
    {
      get
      {
        if (formCacheItemPolicy == null)
        {
          formCacheItemPolicy = new CacheItemPolicy { SlidingExpiration = new TimeSpan(1, 0, 0) };
        }
        return formCacheItemPolicy;
      }
    }

    /// <summary>
    /// Each cache member locks on the cache instance, so these calls run one at a time. A stored
    /// value that is not of type T counts as a miss.
    /// </summary>
    public bool TryGetCacheValue<T>(string key, out T val) where T : class
    {
      lock (FormCache)
      {
        val = FormCache.Get(key) as T;
        return val != null;
      }
    }

    public void AddCacheValue<T>(string key, T val) where T : class
    {
      lock (FormCache)
      {
        FormCache.Set(key, val, FormCacheItemPolicy);
      }
    }

    /// <summary>
    /// A null or empty key removes every entry; the keys are copied into an array first, so
    /// removing entries does not change the sequence being enumerated.
    /// </summary>
    public void ClearCache(string key = null)
    {
      lock (FormCache)
      {
        if (string.IsNullOrEmpty(key))
        {
          foreach (string toFlush in FormCache.Select(x => x.Key).ToArray())
          {
            FormCache.Remove(toFlush);
          }
        }
        else
        {
          FormCache.Remove(key);
        }
      }
    }
    #endregion



    #region Implementacja IBusyIndicatorProvider

    /// <summary>
    /// Raised with true by ShowBusyIndicator and with false by HideBusyIndicator; with no
    /// subscribers nothing happens.
    /// </summary>
    public event Action<bool> BusyIndicatorVisibilityChanged;

    public void ShowBusyIndicator()
    {
      if (BusyIndicatorVisibilityChanged != null) { BusyIndicatorVisibilityChanged(true); }
    }

    public void HideBusyIndicator()
    {
      if (BusyIndicatorVisibilityChanged != null) { BusyIndicatorVisibilityChanged(false); }
    }

    #endregion






    #region Auto update
    /// <summary>
    /// A delayed update is waiting exactly while the timer field is set.
    /// </summary>
    protected bool IsRecordUpdatePlanned
    {
      get { return dispatcherUpdateTimer != null; }
    }

    /// <summary>
    /// Delayed updates run only in edit mode and while the frame is neither reverting nor disposing
    /// or disposed.
    /// </summary>
    private bool CanRunUpdate
    {
      get
      {
        return IsEditMode && !IsRevertingFrame && !IsDisposing && !IsDisposed;
      }
    }

    /// <summary>
    /// The timer is stopped before it is dropped, so the old timer raises no further ticks.
    /// </summary>
    private void ClearUpdateDispatcher()
    {
      lock (dispatcherUpdateLock)
      {
        if (dispatcherUpdateTimer != null) dispatcherUpdateTimer.Stop();
        dispatcherUpdateTimer = null;
        dispatcherUpdateAction = null;
      }
    }

    /// <summary>
    /// Replaces any waiting update. A timer tick calls the action with true, meaning asynchronous,
    /// while RunUpdateDispatcher calls it with false; the timer itself is stopped by the action
    /// through ClearUpdateDispatcher.
    /// </summary>
    private void CreateUpdateDispatcher(int latency, Action<bool> updateAction)
    {
      ClearUpdateDispatcher();

      dispatcherUpdateAction = updateAction;

      dispatcherUpdateTimer = new System.Windows.Threading.DispatcherTimer();
      dispatcherUpdateTimer.Interval = TimeSpan.FromMilliseconds(latency);
      dispatcherUpdateTimer.Tick += new EventHandler((s, e) => { updateAction(true); });
      dispatcherUpdateTimer.Start();
    }

    private void RunUpdateDispatcher(bool forceUpdate, bool needBusyIndicator = true)
    {
      lock (dispatcherUpdateLock)
      {
        // Because | binds tighter than &&, the indicator shows when needBusyIndicator is set and
        // an update is either waiting or forced.
        bool showBusyInd = needBusyIndicator && IsRecordUpdatePlanned | forceUpdate;
        try
        {
          if (showBusyInd) ShowBusyIndicator();
          // A waiting update runs now and synchronously, and the dispatcher is cleared; otherwise
          // a forced update reloads right away. The action takes the same lock again, which works
          // because Monitor locks are reentrant on one thread.
          if (IsRecordUpdatePlanned)
          {
            if (dispatcherUpdateAction != null) dispatcherUpdateAction(false);
            ClearUpdateDispatcher();
          }
          else if (forceUpdate)
          {
            UpdateAndApplyDataAsync(true, null, false);
          }
        }
        finally
        {
          if (showBusyInd) HideBusyIndicator();
        }
      }
    }

    /// <summary>
    /// Skipped unless the root metadata allows updates during editing. A latency of zero or below,
    /// or a new record, runs at once: -1 runs asynchronously, while 0 or a new record runs
    /// synchronously. A latency of 500 on an existing record waits 500 ms on the timer.
    /// </summary>
    private void UpdateAndApplyData(bool reloading, Action finalizeAction = null)
    {
      if (!RootItem.UIMetadata.UpdateDuringEdit) return;

      int latency = RootItem.UIMetadata.UpdateDuringEditLatency;
      if (latency <= 0 || IsNewData())
      {
        UpdateAndApplyDataAsync(reloading, finalizeAction, latency < 0);
      }
      else
      {
        lock (dispatcherUpdateLock)
        {
          CreateUpdateDispatcher(latency, (runAsynchronously) =>
          {
            lock (dispatcherUpdateLock)
            {
              // Checking the timer again inside the lock makes a tick that races with a flush or
              // cancel do nothing once the timer is cleared. The timer is cleared before the
              // update runs, so the update may schedule a new one.
              if (dispatcherUpdateTimer != null)
              {
                ClearUpdateDispatcher();
                if (CanRunUpdate)
                {
                  UpdateAndApplyDataAsync(reloading, finalizeAction, runAsynchronously);
                }
              }
            }
          });
        }
      }
    }
    #endregion
  }
}
