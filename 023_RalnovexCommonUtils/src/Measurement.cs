/*
 * Times code from construction until Dispose. It logs an info message through log4net only when
 * the elapsed time exceeds the given maximum.
 */
using System;
using System.Diagnostics;
using log4net;

namespace Ralnovex.Common.Utils
{
    class Measurement : IDisposable
    {
        readonly Stopwatch stopwatch;
        readonly TimeSpan max;
        readonly string label;

        public Measurement(string label, TimeSpan max)
        {
            this.max = max;
            this.label = label;
            this.stopwatch = new Stopwatch();
            this.stopwatch.Start();
        }

        private static readonly ILog log = LogManager.GetLogger(typeof(Measurement));

        public void Dispose()
        {
            this.stopwatch.Stop();
            // The comparison is strictly greater, so a run that takes exactly the maximum is not
            // logged.
            if(this.stopwatch.Elapsed > this.max) {
                log.Info($"{this.label} took longer than the expected max time. Actual: {this.stopwatch.Elapsed} Max: {this.max}");
            }
        }
    }
}
