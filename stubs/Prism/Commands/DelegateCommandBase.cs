// Stand-in for Prism's DelegateCommandBase: an ICommand whose CanExecuteChanged is raised on the
// thread that created it.
using System;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Called away from the captured synchronization context, RaiseCanExecuteChanged posts
    /// CanExecuteChanged to it; with none captured, or on that context, it raises the event at
    /// once.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            if (this.context != null && this.context != SynchronizationContext.Current)
            {
                this.context.Post(_ => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            }
            else
            {
                this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected abstract void Execute(object parameter);

        protected abstract bool CanExecute(object parameter);

        void ICommand.Execute(object parameter) => this.Execute(parameter);

        bool ICommand.CanExecute(object parameter) => this.CanExecute(parameter);
    }
}
