using System;
using System.Diagnostics;
using System.Linq;
using Sage.PL.Common.Metadata.API.Monitoring;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    /// <summary>Measures the time until Dispose and records it with PerformanceMeterMA, unless the name and arguments are excluded.</summary>
    public sealed class PerformanceMeterMAScope : IDisposable
    {
        private readonly string name;
        private readonly string args;
        private Stopwatch stopwatch;

        public PerformanceMeterMAScope(string name, params string[] args)
        {
            this.name = name;
            this.args = string.Join(",", (args ?? new string[0]).Select(a => a ?? string.Empty));
            if (!PerformanceMeterMA.IsExcluded(name, this.args))
                this.stopwatch = Stopwatch.StartNew();
        }

        public void Dispose()
        {
            var sw = this.stopwatch;
            this.stopwatch = null;
            if (sw == null)
                return;
            sw.Stop();
            PerformanceMeterMA.Record(this.name, this.args, sw.Elapsed);
        }
    }
}
