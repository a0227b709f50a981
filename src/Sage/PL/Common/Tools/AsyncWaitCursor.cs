using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Sage.PL.Common.Tools
{
    /// <summary>
    /// The wait cursor shown after a delay while at least one Show is not yet matched by a Hide;
    /// safe from any thread.
    /// </summary>
    public static class AsyncWaitCursor
    {
        private static readonly object sync = new object();
        private static int count;

        public static void Show(int delayMs)
        {
            lock (sync)
            {
                count++;
            }
            if (delayMs > 0)
            {
                Task.Delay(delayMs).ContinueWith(_ => Apply(true));
            }
            else
            {
                Apply(true);
            }
        }

        public static void Hide()
        {
            lock (sync)
            {
                if (count == 0 || --count > 0)
                {
                    return;
                }
            }
            Apply(false);
        }

        /// <summary>
        /// Sets (or clears) the cursor on the UI thread unless the count has since turned the other
        /// way.
        /// </summary>
        private static void Apply(bool wait)
        {
            Action action = () =>
            {
                lock (sync)
                {
                    if ((count > 0) != wait)
                    {
                        return;
                    }
                }
                Mouse.OverrideCursor = wait ? Cursors.Wait : null;
            };
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return;
            }
            if (dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
