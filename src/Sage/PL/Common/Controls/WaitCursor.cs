using System;
using System.Windows.Input;

namespace Sage.PL.Common.Controls
{
    /// <summary>Shows the wait cursor until disposed, then restores the previous one.</summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previous;
        private bool disposed;

        public WaitCursor()
        {
            Run(() =>
            {
                var old = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                return old;
            }, out this.previous);
        }

        public void Dispose()
        {
            if (this.disposed)
                return;
            this.disposed = true;
            var old = this.previous;
            Run(() => Mouse.OverrideCursor = old, out _);
        }

        private static void Run(Func<Cursor> action, out Cursor result)
        {
            result = null;
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;
            result = dispatcher.CheckAccess() ? action() : dispatcher.Invoke(action);
        }
    }
}
