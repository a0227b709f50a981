using System;
using System.Diagnostics;
using Sage.PL.Common.Metadata.API.Monitoring;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    /// <summary>
    /// Measures the time until Dispose and records it with PerformanceMeterMA, unless the name and
    /// arguments are excluded.
    /// </summary>
    public sealed class PerformanceMeterMAScope : IDisposable
    {
        private readonly string name;
        private readonly string args;
        private readonly Stopwatch stopwatch;

        public PerformanceMeterMAScope(string name, params string[] args)
        {
            this.name = name;
            this.args = string.Join(",", args);
            if (!PerformanceMeterMA.IsExcluded(name, this.args))
            {
                this.stopwatch = Stopwatch.StartNew();
            }
        }

        public void Dispose()
        {
            if (this.stopwatch != null)
            {
                PerformanceMeterMA.Record(this.name, this.args, this.stopwatch.Elapsed);
            }
        }
    }
}
