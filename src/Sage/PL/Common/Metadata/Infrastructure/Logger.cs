using System.Diagnostics;

namespace Sage.PL.Common.Metadata.Infrastructure
{
    /// <summary>
    /// Writes diagnostic messages to the trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}
