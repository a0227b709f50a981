using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Sage.PL.App.Interfaces.Commands;
using Sage.PL.App.Interfaces.DTO;
using Sage.PL.Common.Controls.Commands;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Interfaces;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;

namespace Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.Helpers
{
    /// <summary>
    /// Creates the form's operation commands over the view model's callbacks; can-execute is
    /// re-queried when the form's state changes.
    /// </summary>
    public class CommandsManager
    {
        private readonly object sync = new object();
        private readonly List<DelegateCommandBase> commands = new List<DelegateCommandBase>();
        private Action<UIItem, DataOperation, CardIndexCommandParam> execute;
        private Func<UIItem, UIDataOperation, OperationResult> canExecute;

        public void Initialize(IFormDataProvider provider, Action<UIItem, DataOperation, CardIndexCommandParam> execute, Func<UIItem, UIDataOperation, OperationResult> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// owner is the Parent of a parameter-less execution; externalHandling runs after each;
        /// relatedXPath is not needed, as every change re-queries can-execute.
        /// </summary>
        public DelegateCommand<CardIndexCommandParam> CreateCommand(UIItem item, UIDataOperation operation, object owner = null, Action externalHandling = null, string relatedXPath = null)
        {
            var command = new DelegateCommand<CardIndexCommandParam>(
                p =>
                {
                    this.execute?.Invoke(item, operation, p ?? new CardIndexCommandParam { Parent = owner });
                    externalHandling?.Invoke();
                },
                p => CanExecute(item, operation));
            lock (this.sync)
            {
                this.commands.Add(command);
            }
            return command;
        }

        /// <summary>
        /// A toolbar command (or split button with contextMenu) wrapping CreateCommand's command;
        /// onInit gives its initial state.
        /// </summary>
        public ICommandPlugin CreateCommandPlugin(UIItem item, UIDataOperation operation, object contextMenu, object owner, Func<bool?> onInit = null, Action externalHandling = null, string relatedXPath = null)
        {
            var command = CreateCommand(item, operation, owner, externalHandling, relatedXPath);
            return new RendererControlCommandWrapperPlugin<RendererControlViewModel>(command, KeyGestureHelper.ConvertFromString(operation.KeyGestureText))
            {
                ContextMenu = contextMenu,
                StateInitializer = onInit
            };
        }

        private bool CanExecute(UIItem item, UIDataOperation operation)
        {
            var result = this.canExecute?.Invoke(item, operation);
            if (result == null || result.IsError)
            {
                return false;
            }
            if (result.ResultData is CanExecuteOperationResultData data)
            {
                return data.Result;
            }
            return result.ResultData as bool? ?? false;
        }

        /// <summary>
        /// Re-queries can-execute of every command on any change: the host's CanExecuteOperation is
        /// given the whole data.
        /// </summary>
        internal void Recalculate(CalculatingConditionsManagers.Change change)
        {
            List<DelegateCommandBase> stale;
            lock (this.sync)
            {
                stale = this.commands.ToList();
            }
            foreach (var command in stale)
            {
                command.RaiseCanExecuteChanged();
            }
        }

        internal void Clear()
        {
            lock (this.sync)
            {
                this.commands.Clear();
            }
        }
    }
}
