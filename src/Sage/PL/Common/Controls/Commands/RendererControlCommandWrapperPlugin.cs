/*
 * Adapts an ICommand into a toolbar plugin that the host can bind to. Every display property
 * raises PropertyChanged through one Set helper, and only when its value really changes. Execution
 * passes straight to the wrapped command, while CanExecute also requires IsEnabled.
 * CanExecuteChanged from the wrapped command is re-raised with the plugin as sender, so raising it
 * through the wrapped command reaches the plugin's listeners too. State can be filled lazily from
 * StateInitializer on its first read.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Commands;
using Sage.PL.App.Interfaces.Commands;

namespace Sage.PL.Common.Controls.Commands
{
    /// <summary>
    /// Toolbar plugin around a command of a view model of type T.
    /// </summary>
    public class RendererControlCommandWrapperPlugin<T> : ICommandPlugin where T : class
    {
        private readonly ICommand command;
        private string headerInfo, headerInfo2, imageSourceName, stateParameterName, testId;
        /// <summary>
        /// isVisible and isEnabled start true; stateRead records whether State has been read or
        /// set, so the initializer runs at most once.
        /// </summary>
        private bool showCommandLabel, hasState, state, stateRead, isVisible = true, isEnabled = true;
        private HorizontalAlignment horizontalAlignment;
        private Orientation orientation;
        private object toolbarTipContent;

        public RendererControlCommandWrapperPlugin(ICommand command, KeyGesture keyGesture)
        {
            this.command = command;
            this.KeyGesture = keyGesture;
            // Re-raised with this as sender, so the host sees the plugin, not the wrapped command,
            // as the source.
            command.CanExecuteChanged += (s, e) => CanExecuteChanged?.Invoke(this, e);
        }

        public event EventHandler CanExecuteChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public KeyGesture KeyGesture { get; }

        /// <summary>
        /// The split button's menu, if any.
        /// </summary>
        public object ContextMenu { get; set; }

        /// <summary>
        /// Gives the initial State on its first read; null keeps the current one.
        /// </summary>
        public Func<bool?> StateInitializer { get; set; }

        public string HeaderInfo { get => this.headerInfo; set => Set(ref this.headerInfo, value); }
        public string HeaderInfo2 { get => this.headerInfo2; set => Set(ref this.headerInfo2, value); }
        public bool ShowCommandLabel { get => this.showCommandLabel; set => Set(ref this.showCommandLabel, value); }
        public string ImageSourceName { get => this.imageSourceName; set => Set(ref this.imageSourceName, value); }
        public bool HasState { get => this.hasState; set => Set(ref this.hasState, value); }
        public string StateParameterName { get => this.stateParameterName; set => Set(ref this.stateParameterName, value); }
        public HorizontalAlignment HorizontalAlignment { get => this.horizontalAlignment; set => Set(ref this.horizontalAlignment, value); }
        public Orientation Orientation { get => this.orientation; set => Set(ref this.orientation, value); }
        public string TestId { get => this.testId; set => Set(ref this.testId, value); }
        public object ToolbarTipContent { get => this.toolbarTipContent; set => Set(ref this.toolbarTipContent, value); }
        public bool IsVisible { get => this.isVisible; set => Set(ref this.isVisible, value); }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                // Set returns false for an equal value, so assigning the same IsEnabled twice
                // raises no CanExecuteChanged.
                if (Set(ref this.isEnabled, value))
                {
                    RaiseCanExecuteChanged();
                }
            }
        }

        public bool State
        {
            get
            {
                // Only the first read asks StateInitializer; when it is absent or returns null,
                // the field keeps its value (false unless set).
                if (!this.stateRead)
                {
                    this.stateRead = true;
                    var initial = StateInitializer?.Invoke();
                    if (initial.HasValue)
                    {
                        this.state = initial.Value;
                    }
                }
                return this.state;
            }
            set
            {
                // Marking the state as read here means a value set before any read is never
                // overwritten by the initializer.
                this.stateRead = true;
                Set(ref this.state, value);
            }
        }

        /// <summary>
        /// IsEnabled acts as an extra gate: with IsEnabled false this is false whatever the wrapped
        /// command says.
        /// </summary>
        public bool CanExecute(object parameter) => this.isEnabled && this.command.CanExecute(parameter);

        public void Execute(object parameter) => this.command.Execute(parameter);

        /// <summary>
        /// Raised through the wrapped command where it can be: a rule may set IsEnabled off the UI
        /// thread, and the command brings the event to the thread that created it.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (this.command is DelegateCommandBase wrapped)
            {
                // The wrapped command raises its own CanExecuteChanged, which the handler added in
                // the constructor forwards to this plugin's listeners.
                wrapped.RaiseCanExecuteChanged();
            }
            else
            {
                // Other commands get the event raised directly, on the calling thread.
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Compares with object.Equals, so null and equal values count as no change; the property
        /// name comes from the calling property, e.g. "HeaderInfo".
        /// </summary>
        private bool Set<TValue>(ref TValue field, TValue value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
