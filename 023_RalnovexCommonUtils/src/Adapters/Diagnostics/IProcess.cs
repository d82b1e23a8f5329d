/*
 * Describes a disposable handle to an operating-system process with the shape of
 * System.Diagnostics.Process. It can be started, given input through StandardInput, and read
 * through StandardOutput or line by line through the data-received events. Callers can wait for it
 * without a limit or for a number of milliseconds, or end it with CloseMainWindow or Kill.
 */
using System;

using System.Diagnostics;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    public interface IProcess : IDisposable
    {
        event EventHandler Disposed;

        event DataReceivedEventHandler ErrorDataReceived;

        event EventHandler Exited;

        event DataReceivedEventHandler OutputDataReceived;

        bool EnableRaisingEvents { get; set; }

        int ExitCode { get; }

        bool HasExited { get; }

        int Id { get; }

        StreamWriter StandardInput { get; }

        StreamReader StandardOutput { get; }

        void BeginErrorReadLine();
        void BeginOutputReadLine();
        void CloseMainWindow();
        void Kill();
        void Start();
        void WaitForExit();
        bool WaitForExit(int milliseconds);
    }
}
