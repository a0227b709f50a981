using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Events;
using Sage.PL.Common.Wpf.Prism;

namespace Sage.PL.Common.Wpf.ViewModel
{
    /// <summary>
    /// Base of the view models: property notification, the master signal manager and the dispose
    /// protocol.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        private volatile bool isDisposed;
        private volatile bool isDisposing;
        private bool dirtyFlag;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDisposed => this.isDisposed;

        /// <summary>
        /// True while Dispose(bool) runs; IsDisposed becomes true only after it.
        /// </summary>
        public bool IsDisposing => this.isDisposing;

        /// <summary>
        /// Unsaved changes of the frame.
        /// </summary>
        public bool DirtyFlag
        {
            get => this.dirtyFlag;
            set
            {
                if (this.dirtyFlag != value)
                {
                    this.dirtyFlag = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The view model's signal manager, shared with its UI items; null before creation and
        /// after Dispose.
        /// </summary>
        protected SignalManager SignalManager { get; private set; }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void CreateMasterSignalManager(IEventAggregator eventAggregator)
        {
            SignalManager = new SignalManager(eventAggregator, GetType().Assembly.GetName().Name);
            SubscribeSignals();
        }

        /// <summary>
        /// Hook for the subscriptions of a derived view model; called once the signal manager
        /// exists.
        /// </summary>
        protected virtual void SubscribeSignals()
        {
        }

        /// <summary>
        /// Called by the host when the frame closes.
        /// </summary>
        public virtual void ClosingFrame()
        {
        }

        public void Dispose()
        {
            if (this.isDisposed || this.isDisposing)
            {
                return;
            }
            this.isDisposing = true;
            try
            {
                Dispose(true);
            }
            finally
            {
                this.isDisposed = true;
                this.isDisposing = false;
            }
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                SignalManager?.Dispose();
                SignalManager = null;
            }
        }
    }
}
