using System;
using System.Collections.Generic;
using Sage.PL.Common.Metadata.Infrastructure;

namespace Sage.PL.Common.Metadata.API.Monitoring
{
    /// <summary>
    /// Measured scope times with a moving average per scope name; excluded name/argument pairs are
    /// not measured.
    /// </summary>
    public static class PerformanceMeterMA
    {
        private const double Alpha = 0.1;
        private static readonly HashSet<string> excluded = new HashSet<string>();
        private static readonly Dictionary<string, double> averages = new Dictionary<string, double>();

        /// <summary>
        /// Never measure the scope with this name and these arguments (joined with ",").
        /// </summary>
        public static void Exclude(string name, string args)
        {
            lock (excluded)
            {
                excluded.Add(name + "|" + args);
            }
        }

        public static bool IsExcluded(string name, string args)
        {
            lock (excluded)
            {
                return excluded.Contains(name + "|" + args);
            }
        }

        /// <summary>
        /// Logs the time of a scope with the moving average of its name.
        /// </summary>
        public static void Record(string name, string args, TimeSpan elapsed)
        {
            double ms = elapsed.TotalMilliseconds, average;
            lock (averages)
            {
                averages[name] = average = averages.TryGetValue(name, out double a) ? a + Alpha * (ms - a) : ms;
            }
            Logger.Info($"{name}({args}): {ms:0} ms, average {average:0} ms");
        }
    }
}
