// Stand-in for Prism's DelegateCommand: an ICommand that calls the given execute and can-execute
// delegates.
using System;

namespace Prism.Commands
{
    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        protected override void Execute(object parameter) => this.execute();

        protected override bool CanExecute(object parameter) => this.canExecute?.Invoke() ?? true;
    }
}
