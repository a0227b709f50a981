using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Sage.PL.App.Interfaces.Commands
{
    /// <summary>
    /// A command the host shows on the form's toolbar.
    /// </summary>
    public interface ICommandPlugin : ICommand, INotifyPropertyChanged
    {
        string HeaderInfo { get; set; }
        string HeaderInfo2 { get; set; }
        bool ShowCommandLabel { get; set; }
        string ImageSourceName { get; set; }
        bool HasState { get; set; }
        bool State { get; set; }
        string StateParameterName { get; set; }
        HorizontalAlignment HorizontalAlignment { get; set; }
        Orientation Orientation { get; set; }
        string TestId { get; set; }
        object ToolbarTipContent { get; set; }
        KeyGesture KeyGesture { get; }

        /// <summary>
        /// Makes the host query CanExecute again.
        /// </summary>
        void RaiseCanExecuteChanged();
    }
}
