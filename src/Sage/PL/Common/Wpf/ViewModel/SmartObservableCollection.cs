/*
 * While SuppressNotifications is on, the overridden raisers swallow collection and property events
 * and only record that the collection changed. Turning it off then raises Count, Item[] and one
 * Reset, so that 100 adds made while suppressed reach bound views as a single rebuild.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Sage.PL.Common.Wpf.ViewModel
{
    /// <summary>
    /// Observable collection whose change events can be held back; turning that off raises one
    /// Reset.
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        private bool suppressNotifications, changedWhileSuppressed;

        public bool SuppressNotifications
        {
            get => this.suppressNotifications;
            set
            {
                this.suppressNotifications = value;
                // If nothing changed while suppressed, turning it off raises nothing at all.
                if (!value && this.changedWhileSuppressed)
                {
                    this.changedWhileSuppressed = false;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
                    this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.suppressNotifications)
            {
                this.changedWhileSuppressed = true;
            }
            else
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Swallowed property changes are not recorded; the replay restores only Count and Item[].
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.suppressNotifications)
            {
                base.OnPropertyChanged(e);
            }
        }
    }
}
