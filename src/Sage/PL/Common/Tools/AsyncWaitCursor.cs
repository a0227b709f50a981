using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Sage.PL.Common.Tools
{
    /// <summary>The wait cursor shown after a delay while at least one Show is not yet matched by a Hide; safe from any thread.</summary>
    public static class AsyncWaitCursor
    {
        private static readonly object sync = new object();
        private static int count;
        private static int generation;

        public static void Show(int delayMs)
        {
            int current;
            lock (sync)
            {
                count++;
                current = generation;
            }
            if (delayMs > 0)
                Task.Delay(delayMs).ContinueWith(_ => Apply(current));
            else
                Apply(current);
        }

        public static void Hide()
        {
            lock (sync)
            {
                if (count == 0)
                    return;
                if (--count > 0)
                    return;
                generation++;
            }
            Dispatch(() =>
            {
                lock (sync)
                {
                    if (count > 0)
                        return;
                }
                Mouse.OverrideCursor = null;
            });
        }

        private static void Apply(int showGeneration)
        {
            Dispatch(() =>
            {
                lock (sync)
                {
                    // A Hide that reached zero since this Show cancels it.
                    if (count == 0 || generation != showGeneration)
                        return;
                }
                Mouse.OverrideCursor = Cursors.Wait;
            });
        }

        private static void Dispatch(Action action)
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }
}
