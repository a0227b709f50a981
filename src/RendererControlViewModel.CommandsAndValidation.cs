/*
 * Builds the buttons, global commands and context-menu entries of a metadata-driven form, each
 * from a UIDataOperation looked up by the item's XPathUI, and registers them with
 * AttributeModificationManager. Operation checks, executions and value-change handlers go through
 * the shared lockOperation monitor, and each entry point waits for it differently. Validation runs
 * locally first. It then either hands back the data's "Validation" operation or merges the
 * messages and shows them through ProcessValidationResults. Chained operations are listed in
 * NextOperations and picked by a byte index, while ValidationMessageResult and lastOperationResult
 * carry validation state between calls.
 */
namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Sage.PL.Common.Metadata.API.DTO;
    using Sage.PL.Common.Metadata.API.Enums;
    using Sage.PL.Common.Metadata.API.Extensions;
    using Sage.PL.Common.Metadata.API.Services;
    using Sage.PL.Common.Metadata.ApplicationLayer.DTO;
    using Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools;
    using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Events;
    using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers;
    using Sage.PL.Common.Wpf.ViewModel;

    using Prism.Commands;

    using Sage.PL.App.Interfaces.Commands;
    using Sage.PL.App.Interfaces.DTO;
    using Sage.PL.Common.Interfaces;
    using Sage.PL.Common.Interfaces.CardIndex;
    using Sage.PL.Common.Interfaces.Schema;
    using Helpers;

    using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
    using Sage.PL.App.Interfaces.Lists;
    using Sage.PL.App.Interfaces.Links;
    using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.EventArguments;
    using Sage.PL.Common.Metadata.API.Schema;
    using Sage.PL.App.Interfaces;

    /// <summary>
    /// Kontrolka do generyczncego interfejsu użytkownika opartego o standardowe elementy
    /// </summary>
    public partial class RendererControlViewModel : ViewModelBase, IMetadataViewModel, IFormDataProvider, ICommandExecutor, IFormCache, IAttributeModificationSubscriber, IBusyIndicatorProvider, IListNavigationClient, ILinkServer, ILinkClient, IClosingFrame
    {
        #region Protected methods

        /// <summary>
        /// Returns null when XPathUI yields no UIDataOperation, when its NodeName does not parse as
        /// a UIMetadataNodes member, or when the node is neither Operation nor MultiButton.
        /// isFormButton picks the icon-and-text variant and enables key gestures.
        /// </summary>
        protected ButtonItem CreateButton(UIItem item, DataMetadataExt metadata, bool isFormButton, Action externalHandling = null, string relatedXPath = null)
        {
            ButtonItem button = null;

            if (GetOperationUIMetadata(metadata.XPathUI) is UIDataOperation operation &&
                Enum.TryParse(operation.NodeName, out UIMetadataNodes nodeName))
            {
                // UIMetadata is looked up separately from the operation and given both to the
                // constructor and to the UIMetadata property below; an empty XPathUI gives null.
                UIMetadata uiMetadata = !string.IsNullOrEmpty(metadata.XPathUI) ? GetUIMetadata(metadata.XPathUI) : null;

                switch (nodeName)
                {
                    case UIMetadataNodes.Operation:
                        if (!string.IsNullOrEmpty(operation.IconName))
                        {
                            // With an icon, a form button shows the icon plus an empty text
                            // argument and a non-form button shows only the icon. Without an icon,
                            // a plain ButtonItem shows DisplayName; all three take Style from the
                            // operation.
                            if (isFormButton)
                                button = new ButtonWithIconAndTextItem(operation.OperationName, operation.IconName, string.Empty, null, operation, uiMetadata) { Style = operation.Style };
                            else
                                button = new ButtonWithIconItem(operation.OperationName, operation.IconName, null, operation, uiMetadata) { Style = operation.Style };
                        }
                        else
                            button = new ButtonItem(operation.OperationName, operation.DisplayName, null, operation, uiMetadata) { Style = operation.Style };

                        // The command plugin receives the button itself, the optional
                        // externalHandling callback and relatedXPath, so execution is tied to this
                        // button.
                        button.Command = CommandsManager.CreateCommandPlugin(item, operation, null, button, externalHandling: externalHandling, relatedXPath: relatedXPath);
                        button.UIMetadata = uiMetadata;
                        button.XPathUI = metadata.XPathUI;
                        button.XPath = operation.DataXPath;

                        // Only form buttons get gestures: KeyGesture is parsed from
                        // KeyGestureText, while KeyGestureDisplayText is only the text shown.
                        if (isFormButton)
                        {
                            button.KeyGestureText = operation.KeyGestureText;
                            button.KeyGestureDisplayText = operation.KeyGestureDisplayText;
                            button.KeyGesture = KeyGestureHelper.ConvertFromString(operation.KeyGestureText);
                        }

                        break;

                    // A multi-button gets no command of its own. Its entries are built recursively
                    // from metadata.Fields, always as form buttons, and only non-null children are
                    // added and pointed back at their parent.
                    case UIMetadataNodes.MultiButton:
                        button = new MultiButtonItem(operation, uiMetadata) { XPathUI = metadata.XPathUI };
                        foreach (var childMetadata in metadata.Fields)
                        {
                            var childButton = CreateButton(item, childMetadata, true);
                            if (childButton != null)
                            {
                                button.ButtonItems.Add(childButton);
                                childButton.MultiButtonParent = button as MultiButtonItem;
                            }

                        }
                        break;
                }

                if (button != null)
                {
                    // Linked before its rules apply, so that what its command does not take (a
                    // multi-button has none) reaches its UI metadata.
                    button.RelatedAttributeModificationSubscriber = this;
                    AttributeModificationManager.RegisterModifier(button);
                }
            }

            return button;
        }

        /// <summary>
        /// Only GlobalCommand nodes produce a result and every other case returns null. DisplayName
        /// serves as hierarchical name, test id and header alike, and InputGestureText is the raw
        /// KeyGestureText, unlike context-menu entries, which prefer the display text.
        /// </summary>
        protected CardIndexMenuOperation CreateGlobalCommand(ComplexUIItem item, DataMetadataExt metadata)
        {
            if (GetOperationUIMetadata(metadata.XPathUI) is UIDataOperation operation &&
                Enum.TryParse(operation.NodeName, out UIMetadataNodes nodeName))
            {
                if (nodeName == UIMetadataNodes.GlobalCommand)
                {
                    var menuOperation = new CardIndexMenuOperation();

                    menuOperation.NameWithHierarchy = operation.DisplayName;
                    menuOperation.TestId = operation.DisplayName;
                    menuOperation.HeaderInfo = operation.DisplayName;
                    menuOperation.HotKey = KeyGestureHelper.ConvertFromString(operation.KeyGestureText);
                    menuOperation.InputGestureText = operation.KeyGestureText;

                    menuOperation.CardIndexMenuOperations = new List<CardIndexMenuOperation>();
                    menuOperation.Command = CommandsManager.CreateCommand(item, operation, menuOperation);

                    // Registered unconditionally, wrapped in a CommandItem with its UI metadata,
                    // so attribute modifications can reach this menu entry.
                    AttributeModificationManager.RegisterModifier(new CommandItem(menuOperation, operation, GetUIMetadata(metadata.XPathUI)));

                    return menuOperation;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one context-menu entry, or a submenu for a collection node; other node kinds
        /// return null. parentDisplayName and parentTestIDPath carry the accumulated path down the
        /// recursion.
        /// </summary>
        protected CardIndexMenuOperation CreateMenuItem(ComplexUIItem item, DataMetadataExt metadata, string parentDisplayName = null, string parentTestIDPath = null)
        {
            CardIndexMenuOperation menuOperation = null;

            if (GetOperationUIMetadata(metadata.XPathUI) is UIDataOperation operation &&
                Enum.TryParse(operation.NodeName, out UIMetadataNodes nodeName))
            {
                switch (nodeName)
                {
                    case UIMetadataNodes.ContextOperation:
                    case UIMetadataNodes.CollectionOfContextOperations:
                        
                        menuOperation = new CardIndexMenuOperation();

                        // name as hierarchy of displaynames
                        if (!string.IsNullOrEmpty(parentDisplayName)) 
                            parentDisplayName += "~/!" + operation.DisplayName;
                        else
                            parentDisplayName = operation.DisplayName;

                        // test id as hierarchy of operation names
                        if (!string.IsNullOrEmpty(parentTestIDPath))
                            parentTestIDPath = XPathExtensions.Join(parentTestIDPath, operation.OperationName);
                        else
                            parentTestIDPath = "ContextMenu:" + XPathExtensions.Join(operation.DataXPath, operation.OperationName);

                        // For a collection "Edit" holding an operation "Copy", the child's
                        // NameWithHierarchy becomes "Edit~/!Copy" while HeaderInfo stays "Copy".
                        // The test id gets the "ContextMenu:" prefix only at the top level, and
                        // deeper levels are appended with XPathExtensions.Join.
                        menuOperation.NameWithHierarchy = parentDisplayName;
                        menuOperation.TestId = parentTestIDPath;
                        menuOperation.HeaderInfo = operation.DisplayName;
                        menuOperation.HotKey = KeyGestureHelper.ConvertFromString(operation.KeyGestureText);
                        // The shown gesture text prefers KeyGestureDisplayText and falls back to
                        // KeyGestureText; HotKey is always parsed from KeyGestureText.
                        menuOperation.InputGestureText = operation.KeyGestureDisplayText ?? operation.KeyGestureText;

                        menuOperation.CardIndexMenuOperations = new List<CardIndexMenuOperation>();

                        if (nodeName == UIMetadataNodes.ContextOperation)
                        {
                            // The root item is not attached as ExtraObject; any other item travels
                            // with the menu operation.
                            if (item != RootItem)
                                menuOperation.ExtraObject = item;

                            menuOperation.Command = CommandsManager.CreateCommand(item, operation, menuOperation);
                        }
                        else if (nodeName == UIMetadataNodes.CollectionOfContextOperations)
                        {
                            // A submenu gets a command that does nothing and can always execute,
                            // so it is non-null and still gets registered below.
                            menuOperation.Command = new DelegateCommand<CardIndexCommandParam>(p => { }, p => { return true; });
                            foreach (var childMetadata in metadata.Fields)
                            {
                                // Every child receives the prefixes already extended for this
                                // collection, so siblings share one parent path.
                                CardIndexMenuOperation childOp = CreateMenuItem(item, childMetadata, parentDisplayName, parentTestIDPath);
                                if (childOp != null)
                                    menuOperation.CardIndexMenuOperations.Add(childOp);
                            }
                        }

                        // Only a context operation whose CreateCommand returned null is left
                        // unregistered.
                        if (menuOperation.Command != null)
                            AttributeModificationManager.RegisterModifier(new CommandItem(menuOperation, operation, GetUIMetadata(metadata.XPathUI)));
                            
                        break;
                }
            }

            return menuOperation;
        }

        /// <summary>
        /// Raises PropertyChanged for ContextMenuItems so bound views re-read the menu; nothing is
        /// rebuilt here.
        /// </summary>
        public void RefreshContextMenu()
        {
            OnPropertyChanged(nameof(ContextMenuItems));
        }

        /// <summary>
        ///Wykonuje w bezpieczny sposób. Zapewniona synchronizacja wykonania
        /// </summary>
        private OperationResult SafeCanExecuteOperationCommand(UIItem uiItem, Sage.PL.Common.Metadata.API.DTO.UIDataOperation operationDetails, int timeout = 500)
        {
            // Waits at most timeout milliseconds (default 500) for lockOperation and returns null
            // on timeout, the same value CanExecuteOperationCommand gives when no check was
            // possible. Monitor is re-entrant, so a thread already holding the lock gets in at
            // once.
            if (!Monitor.TryEnter(this.lockOperation, TimeSpan.FromMilliseconds(timeout)))
                return null;

            try
            {
                return CanExecuteOperationCommand(uiItem, operationDetails);
            }
            finally
            {
                Monitor.Exit(this.lockOperation);
            }
        }

        /// <summary>
        ///Wykonuje w bezpieczny sposób. Zapewniona synchronizacja wykonania
        /// </summary>
        private void SafeOperationCommandExecuted(UIItem uiItem, DataOperation operation, CardIndexCommandParam commandParam,int timeout = 500)
        {
            // The call is dropped silently, not queued, while data is loading or when the lock is
            // not free within the timeout.
            if (this.loadingData || !Monitor.TryEnter(this.lockOperation, TimeSpan.FromMilliseconds(timeout)))
                return;
            
            try
            {
                OperationCommandExecuted(uiItem, operation, commandParam);
            }
            finally
            {
                Monitor.Exit(this.lockOperation);
            }
        }

        /// <summary>
        /// Wykonuje w bezpieczny sposób. Zapewniona synchronizacja wykonania
        /// </summary>
        private void SafeExecuteValueChangedOperation(string propertyName, UIItem uiItem, string xPath, string valueChangedDataXPath, object newValue, object oldValue, bool? currentItemLock, int timeout = 500)
        {
            bool busyIndicatorDisplayed = false;
            // Unlike the other wrappers this never gives up. It retries in timeout-sized waits,
            // shows the busy indicator once after the first failed wait, and hides it as soon as
            // the lock is taken, before the handler runs.
            while (!Monitor.TryEnter(this.lockOperation, TimeSpan.FromMilliseconds(timeout)))
            {
                if (!busyIndicatorDisplayed)
                {
                    ShowBusyIndicator();
                    busyIndicatorDisplayed = true;
                }
            }

            try
            {
                if (busyIndicatorDisplayed)
                {
                    HideBusyIndicator();
                }

                ExecuteValueChangedOperation(propertyName, uiItem, xPath, valueChangedDataXPath, newValue, oldValue, currentItemLock);
            }
            finally
            {
                Monitor.Exit(this.lockOperation);
            }
        }

        /// <summary>
        /// Sprawdza czy dla podanego UIItem można wykonać operację
        /// </summary>
        /// <param name="uiItem">Element</param>
        /// <param name="operationDetails">Operacja</param>
        private OperationResult CanExecuteOperationCommand(UIItem uiItem, Sage.PL.Common.Metadata.API.DTO.UIDataOperation operationDetails)
        {
            try
            {
                // A DisplayName of "-" gives null without asking any service, and so does a null
                // DisplayName, because the null-conditional comparison yields null rather than
                // false.
                if (operationDetails.DisplayName?.Equals("-") == false)
                {
                    // The service is resolved per DataXPath, and the check runs against
                    // this.loadedData with params built from the operation name, the item and its
                    // Tags.
                    IDataOperationsService dataOperations = this.GetDataOperationsService(operationDetails.DataXPath);
                    if (dataOperations != null)
                    {
                        var opParams = this.GetOperationParams(operationDetails.OperationName, uiItem, operationDetails.Tags);
                        ExecuteOperationArgs args = new ExecuteOperationArgs(operationDetails.DataXPath, operationDetails.OperationName, this.loadedData, opParams);
                        return dataOperations.CanExecuteOperation(args);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed to HandleException with true and become a null result.
                HandleException(ex, true);
            }

            return null;
        }

        /// <summary>
        /// Wykonuje walidację lokalną (synchronicznie)
        /// </summary>
        protected void ExecuteLocalValidation(UIItem uiItem)
        {
            // ValidationMessageResult is reset to Nothing on every call, even for a null item, so
            // a Continue chosen for an earlier warning does not carry over.
            using (new PerformanceMeterMAScope(nameof(ExecuteLocalValidation), uiItem?.XPath))
            {
                ValidationMessageResult = MessageResult.Nothing;

                // No validation for null item
                if (uiItem == null)
                    return;

                ClearValidationMessages(uiItem);

                // Client-side rules run when forced by UseLocalValidation or when the loaded data
                // has no "Validation" operation. Otherwise only the messages are cleared and
                // lastOperationResult is left as it was.
                if (UseLocalValidation || !IsDataOperationAvailable(loadedDataXPath, "Validation"))
                {
                    uiItem.Validate(uiItem);
                    // The result is built as if a "Validation" operation had run on
                    // loadedDataXPath, with no data or params, holding the item's
                    // ValidationMessages.
                    this.lastOperationResult = new OperationResult(new ExecuteOperationArgs(loadedDataXPath, "Validation", null, null))
                    {
                        Messages = uiItem.ValidationMessages,
                    };
                }
            }
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        private static string GetOperationName(DataOperation operation, byte? nextOpIndex)
        {
            // Without an index the operation's own name is returned; with one, the chain entry at
            // that position is used. For entries that split into [Save, Close], index 1 gives
            // "Close", while index 2, like an empty chain, gives an empty string.
            if (!nextOpIndex.HasValue)
                return operation.OperationName;

            var nextOperations = GetNextOperations(operation, nextOpIndex);

            if (nextOperations == null || nextOperations.Length == 0 || nextOpIndex.Value >= nextOperations.Length)
                return string.Empty;

            // GetNextOperations already trims the entries, so this Trim changes nothing.
            return nextOperations[nextOpIndex.Value].Trim();
        }

        /// <summary>
        /// Makes the same selection as GetOperationName, but an entry may carry a path. Its
        /// Parent() becomes the data path and its GetLastElement() the name, falling back to the
        /// operation's DataXPath and to the whole entry when these are empty. No index returns the
        /// operation's own pair, and a missing entry returns two empty strings.
        /// </summary>
        private static (string NextOperation, string NextDataXPath) GetOperationNameAndPath(DataOperation operation, byte? nextOpIndex)
        {
            if (!nextOpIndex.HasValue)
                return (operation.OperationName, operation.DataXPath);

            var nextOperations = GetNextOperations(operation, nextOpIndex);

            if (nextOperations == null || nextOperations.Length == 0 || nextOpIndex.Value >= nextOperations.Length)
                return (string.Empty, string.Empty);

            var nextOperationFromSequence = nextOperations[nextOpIndex.Value];
            var dataPath = nextOperationFromSequence.Parent();

            if (string.IsNullOrEmpty(dataPath))
                dataPath = operation.DataXPath;

            var operationName = nextOperationFromSequence.GetLastElement();

            if (string.IsNullOrEmpty(operationName))
                operationName = nextOperationFromSequence;

            return (operationName, dataPath);
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        private static string[] GetNextOperations(DataOperation operation, byte? nextOpIndex)
        {
            // A null operation throws ArgumentNullException, and a non-UI operation throws
            // ArgumentException, since only UIDataOperation has NextOperations.
            if (operation == null)
                throw new ArgumentNullException(nameof(operation));

            if (operation is UIDataOperation uiOperation)
            {
                if (string.IsNullOrWhiteSpace(uiOperation.NextOperations))
                {
                    return null;
                }

                // Empty pieces are dropped before trimming, so a piece made only of spaces
                // survives as an empty string.
                var nextOperations = uiOperation.NextOperations.Split(_OperationNameSeparators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                nextOperations = Array.ConvertAll(nextOperations, x => x.Trim());
                return nextOperations;
            }

            throw new ArgumentException($"Gdy argument '{nameof(nextOpIndex)}.{nextOpIndex.HasValue}' posiada wartość argument '{nameof(operation)}' musi być typu '{nameof(UIDataOperation)}'.", nameof(operation));
        }

        /// <summary>
        /// Zwraca informację czy można dokończyć wykonanie kolejnej operacji
        /// </summary>
        protected bool HandleValidationResults(UIItem uiItem, DataOperation operation, OperationResult operationResult, byte? nextOpIndex, out bool shouldReturn)
        {
            // Works on a list seeded from the item's current messages; server messages are merged
            // into this list, not into uiItem.ValidationMessages.
            DataFieldMessagesList validationMessages = new DataFieldMessagesList(uiItem.ValidationMessages);

            // set msg validation in related xpath uiItems
            if (operationResult?.Messages?.Count > 0)
            {
                // The merge is synchronous, so the severity check below sees these messages at
                // once.
                operationResult.Messages.ForEach(x => validationMessages.Merge(x));

                // Distribution to the individual items runs in a task started with
                // Task.Factory.StartNew, without being awaited. A message whose XPath matches no
                // item lands on uiItem, and once the loop ends the continuation fires all messages
                // from RootItem on uiTaskScheduler.
                Task
                    .Factory
                    .StartNew(() =>
                    {
                        foreach (DataFieldMessage msg in operationResult.Messages)
                        {
                            List<UIItem> itemsToSetMessages = GetUIItemsByXPath(msg.XPath).ToList();

                            if (itemsToSetMessages.Count > 0)
                            {
                                itemsToSetMessages.ForEach(x => x.AddValidationMessage(msg));
                            }
                            else
                            {
                                uiItem.AddValidationMessage(msg);
                            }
                        }
                    })
                    .ContinueWith(t => RootItem?.FireAllValidationMessages(), this.uiTaskScheduler);
            }

            MessageSeverity operationResultStatus = validationMessages.HighestSeverity;

            // Because && binds tighter than ||, an Error always stops the flow, a Warning stops it
            // only while ValidationMessageResult is not Continue, and any other severity proceeds
            // with true.
            if (operationResultStatus.Equals(MessageSeverity.Error) || operationResultStatus.Equals(MessageSeverity.Warning) && !this.ValidationMessageResult.Equals(MessageResult.Continue))
            {
                validationMessages = PrepareValidationMessages(validationMessages);
                // shouldReturn is the Cancel flag left by the dialog handlers. When not cancelled,
                // the caller is still told to return unless the first chained operation is Close;
                // either way the method reports false.
                shouldReturn = ShowValidation(uiItem, operation, operationResult, nextOpIndex, validationMessages);

                if (!shouldReturn)
                {
                    shouldReturn = !IsCloseTheNextOperation(operation);
                }

                return false;
            }
            else
            {
                shouldReturn = false;
                return true;
            }
        }

        /// <summary>
        /// Sprawdsa, czy Nastepna operacja zamknie okno
        /// </summary>
        private bool IsCloseTheNextOperation(DataOperation operation)
        {
            // Only the first chained entry counts, and it must equal "Close" exactly after
            // trimming, case included.
            return operation is UIDataOperation operationMetadata &&
                !string.IsNullOrEmpty(operationMetadata.NextOperations) &&
                operationMetadata.NextOperations.Split(_OperationNameSeparators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).FirstOrDefault().Trim().Equals("Close");
        }

        /// <summary>
        /// Przygotowuje komunikaty walidacji
        /// </summary>
        private DataFieldMessagesList PrepareValidationMessages(DataFieldMessagesList validationMessages)
        {
            // w przypadku globalnych zostawiamy oryginalną treść komunikatu
            Dictionary<string, bool> uniqueMessages = new Dictionary<string, bool>();

            // Maps each message text to whether it is unique. A first occurrence, or any message
            // without an XPath, sets true, and a repeat with an XPath sets false; a later message
            // without an XPath sets the same text back to true. Distinct relies on
            // DataFieldMessage's own equality.
            foreach (DataFieldMessage message in validationMessages.Distinct())
            {
                if (string.IsNullOrEmpty(message.XPath) || !uniqueMessages.ContainsKey(message.Message))
                {
                    uniqueMessages[message.Message] = true;
                }
                else
                {
                    uniqueMessages[message.Message] = false;
                }
            }

            // Texts shared by field messages are told apart by the field's Description, so two
            // "Value: required" messages on different XPaths become, for example, "Net price:
            // required" and "Gross price: required". Only texts that split on ": " into exactly
            // two parts are rewritten, and the messages are changed in place.
            foreach (DataFieldMessage message in validationMessages.Where(x => !uniqueMessages[x.Message]).ToList())
            {
                UIItem uiItem = GetUIItemsByXPath(message.XPath).Where(x => !String.IsNullOrEmpty(x.Description)).FirstOrDefault();
                if (uiItem != null)
                {
                    string[] parts = message.Message.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length == 2)
                    {
                        message.Message = uiItem.Description + ": " + parts[1];
                    }
                }
            }

            return validationMessages;
        }

        /// <summary>
        /// Wyświetla komunikaty walidacji
        /// </summary>
        private bool ShowValidation(UIItem uiItem, DataOperation operation, OperationResult operationResult, byte? nextOpIndex, DataFieldMessagesList validationMessages)
        {
            // The flag in the args is true when the operation is outside the required-validation
            // set or the highest severity is Error. The first callback focuses the chosen item,
            // and the second passes the dialog outcome to ValidationClosed with the same operation
            // and index.
            MessageSeverity operationResultStatus = validationMessages.HighestSeverity;

            ValidationInfoEventArgs validationInfoModel = new ValidationInfoEventArgs(validationMessages, x =>
            {
                FocusItem(x);
                return;
            }, x =>
            {
                ValidationClosed(x, uiItem, operation, nextOpIndex);
            }, !this.IsRequiredValidation(operation.OperationName) || operationResultStatus.Equals(MessageSeverity.Error), "Kontrola poprawności danych");

            // The event is raised synchronously; with no subscriber, Cancel keeps the value the
            // args were created with.
            this.ProcessValidationResults?.Invoke(this, validationInfoModel);

            return validationInfoModel.Cancel;
        }

        /// <summary>
        /// Określa czy przekazana operacja wymaga walidacji
        /// </summary>
        public bool IsRequiredValidation(string operationName) => Sage.PL.Common.Metadata.API.Enums.CommonOperations.RequiredValidationOperations.Contains(operationName);

        /// <summary>
        /// Wykonuje walidację lokalną i określa, czy należy wykonać operację walidacji po stronie serwera
        /// </summary>
        private (bool shouldReturn, DataOperation newOperation) DoValidation(UIItem uiItem, DataOperation operation, byte? nextOpIndex)
        {
            // Holds lockOperation for the whole check; since the monitor is re-entrant, a caller
            // already holding it on the same thread does not block.
            lock (this.lockOperation)
            {
                // 1. Uruchom walidację lokalną (synchronicznie)
                ExecuteLocalValidation(uiItem);

                // 2. Sprawdź czy jest konieczność walidacji danych i można ją wykonać ze strony serwera
                string operationName = GetOperationName(operation, nextOpIndex);
                // Uses the name picked by nextOpIndex but looks it up on the original operation's
                // DataXPath. It goes on when a required-validation operation meets an item in
                // Error, or when the operation is not available at all.
                if (this.IsRequiredValidation(operationName) && uiItem.ValidationStatus == MessageSeverity.Error ||
                    !this.IsDataOperationAvailable(operation.DataXPath, operationName))
                {
                    // If the data offers a "Validation" operation, it is returned for the caller
                    // to run instead, with shouldReturn false. Only otherwise are the local
                    // messages judged here, with no server result.
                    DataOperation validationOperation = GetDataOperation(operation.DataXPath, "Validation");

                    if (validationOperation != null)
                    {
                        return (false, validationOperation);
                    }

                    // obsługa wyników walidacji
                    if (!this.HandleValidationResults(uiItem, operation, null, nextOpIndex, out bool shouldReturn))
                        return (shouldReturn, null);
                }

                // Reached when validation lets the flow continue or no check was needed: no stop
                // and no replacement operation.
                return (false, null);
            }
        }

        #endregion Protected methods
    }
}
