/*
 * Sets the WPF mouse override cursor to the wait cursor when constructed and restores the saved
 * cursor on Dispose, so it belongs in a using block.
 */
using System;
using System.Windows.Input;

namespace Sage.PL.Common.Controls
{
    /// <summary>
    /// Shows the wait cursor until disposed, then restores the previous one.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor previous;

        public WaitCursor()
        {
            this.previous = Run(() =>
            {
                var old = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                return old;
            });
        }

        public void Dispose()
        {
            Run(() => Mouse.OverrideCursor = this.previous);
        }

        private static Cursor Run(Func<Cursor> action)
        {
            // Runs the step on the UI thread's dispatcher; with no current Application nothing
            // runs and null comes back.
            return System.Windows.Application.Current?.Dispatcher.Invoke(action);
        }
    }
}
