using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Sage.PL.Common.Interfaces.CardIndex
{
    /// <summary>
    /// An entry of the form's context menu, split button or keyboard shortcuts.
    /// </summary>
    public class CardIndexMenuOperation : INotifyPropertyChanged
    {
        private string headerInfo;
        private bool isVisible = true, isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<CardIndexMenuOperation> CardIndexMenuOperations { get; set; }

        public ICommand Command { get; set; }

        /// <summary>
        /// The item the entry belongs to; the menu shows the entry only over it.
        /// </summary>
        public object ExtraObject { get; set; }

        public KeyGesture HotKey { get; set; }

        public string InputGestureText { get; set; }

        /// <summary>
        /// Display names from the top menu down, joined with "~/!".
        /// </summary>
        public string NameWithHierarchy { get; set; }

        public int Order { get; set; }

        public string TestId { get; set; }

        public string HeaderInfo { get => this.headerInfo; set => Set(ref this.headerInfo, value); }

        public bool IsVisible { get => this.isVisible; set => Set(ref this.isVisible, value); }

        public bool IsEnabled { get => this.isEnabled; set => Set(ref this.isEnabled, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
