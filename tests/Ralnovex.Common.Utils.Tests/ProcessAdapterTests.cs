/*
 * Checks that ProcessAdapter passes each line a child process writes, on standard output and on
 * standard error, to every subscribed handler exactly once.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Ralnovex.Common.Utils.Adapters.Diagnostics;
using Xunit;

namespace Ralnovex.Common.Utils.Tests
{
    public class ProcessAdapterTests
    {
        [Fact]
        public void EachHandlerGetsEachLineOfTheProcessOnce()
        {
            // sh writes "out" to standard output and "err" to standard error, one line each.
            var start = new ProcessStartInfo("sh", "-c \"echo out; echo err >&2\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            var lines = new ConcurrentQueue<string>();
            using (var process = new ProcessAdapter(new Process { StartInfo = start }))
            {
                // Each pass adds one handler per stream, prefixing the lines it gets with its own
                // name; the foreach variable is fresh on each pass, so each lambda keeps its own
                // prefix.
                foreach (var handler in new[] { "first ", "second " })
                {
                    // A null Data marks the end of the stream and is skipped, so only real lines
                    // are counted.
                    process.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(handler + e.Data); };
                    process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(handler + e.Data); };
                }

                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
            }

            // The two streams are read separately, so the arrival order is not fixed; sorting
            // makes the check order-free, and exactly four entries means no handler got a line
            // twice.
            Assert.Equal(new[] { "first err", "first out", "second err", "second out" }, lines.OrderBy(line => line));
        }
    }
}
