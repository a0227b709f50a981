using System;
using System.Runtime;
using System.Threading.Tasks;

namespace Sage.PL.Common.Application.Utils
{
    /// <summary>
    /// Full garbage collection with a compaction of the large object heap.
    /// </summary>
    public static class MemoryCleanupHelper
    {
        /// <summary>
        /// Collects at once, or on the thread pool when blocking is false.
        /// </summary>
        public static void Collect(bool blocking)
        {
            if (blocking)
            {
                CollectNow();
            }
            else
            {
                Task.Run(CollectNow);
            }
        }

        private static void CollectNow()
        {
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
