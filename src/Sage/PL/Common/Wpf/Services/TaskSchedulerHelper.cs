using System.Threading;
using System.Threading.Tasks;

namespace Sage.PL.Common.Wpf.Services
{
    /// <summary>
    /// The task scheduler of the WPF UI thread.
    /// </summary>
    public static class TaskSchedulerHelper
    {
        private static TaskScheduler uiTaskScheduler;

        /// <summary>
        /// Runs tasks on the application's dispatcher; without a WPF application, on the current
        /// synchronization context or the default scheduler.
        /// </summary>
        public static TaskScheduler UITaskScheduler
        {
            get
            {
                if (uiTaskScheduler != null)
                {
                    return uiTaskScheduler;
                }
                var dispatcher = System.Windows.Application.Current?.Dispatcher;
                if (dispatcher != null)
                {
                    return uiTaskScheduler = dispatcher.Invoke(() => TaskScheduler.FromCurrentSynchronizationContext());
                }
                return SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            }
        }
    }
}
