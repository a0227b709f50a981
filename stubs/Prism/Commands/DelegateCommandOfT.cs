// Stand-in for Prism's DelegateCommand<T>: an ICommand that calls the given delegates with the
// command parameter as T.
using System;

namespace Prism.Commands
{
    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        protected override void Execute(object parameter) => this.execute(parameter == null ? default : (T)parameter);

        protected override bool CanExecute(object parameter) => this.canExecute?.Invoke(parameter == null ? default : (T)parameter) ?? true;
    }
}
