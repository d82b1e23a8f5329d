/*
 * Wraps a System.Diagnostics.Process behind IProcess, forwarding properties and methods directly.
 * Its four events are relayed: a private handler on the Process calls the matching On method,
 * which invokes the adapter's own delegate field with the adapter as sender. Disposing the adapter
 * disposes the Process, so the adapter owns it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class ProcessAdapter : IProcess
    {
        /// <summary>
        /// Subscriber lists for the relayed events; a null field means the matching Process event
        /// is not hooked.
        /// </summary>
        private EventHandler disposedHandler;
        private DataReceivedEventHandler errorDataReceivedHandler;
        private EventHandler exitedHandler;
        private DataReceivedEventHandler outputDataReceivedHandler;

        /// <summary>
        /// Disposed by this adapter's Dispose.
        /// </summary>
        private readonly Process process;

        public ProcessAdapter(Process process)
        {
            this.process = process;
        }

        #region IProcess Members

        /// <summary>
        /// The first add hooks the relay onto the Process, and the remove of the last handler unhooks
        /// it, so each handler gets each event once. The other three events work the same way.
        /// </summary>
        public event EventHandler Disposed
        {
            add
            {
                if (disposedHandler == null)
                {
                    process.Disposed += Process_Disposed;
                }
                disposedHandler += value;
            }
            remove
            {
                disposedHandler -= value;
                // After the last removal the field is null again, so a later add hooks the Process
                // event once more.
                if (disposedHandler == null)
                {
                    process.Disposed -= Process_Disposed;
                }
            }
        }

        public event DataReceivedEventHandler ErrorDataReceived
        {
            add
            {
                // Lines arrive only after BeginErrorReadLine, and only if the start info redirects
                // standard error.
                if (errorDataReceivedHandler == null)
                {
                    process.ErrorDataReceived += Process_ErrorDataReceived;
                }
                errorDataReceivedHandler += value;
            }
            remove
            {
                errorDataReceivedHandler -= value;
                if (errorDataReceivedHandler == null)
                {
                    process.ErrorDataReceived -= Process_ErrorDataReceived;
                }
            }
        }

        public event EventHandler Exited
        {
            add
            {
                // The Process raises Exited only while EnableRaisingEvents is true.
                if (exitedHandler == null)
                {
                    process.Exited += Process_Exited;
                }
                exitedHandler += value;
            }
            remove
            {
                exitedHandler -= value;
                if (exitedHandler == null)
                {
                    process.Exited -= Process_Exited;
                }
            }
        }

        public event DataReceivedEventHandler OutputDataReceived
        {
            add
            {
                // Lines arrive only after BeginOutputReadLine, and only if the start info
                // redirects standard output.
                if (outputDataReceivedHandler == null)
                {
                    process.OutputDataReceived += Process_OutputDataReceived;
                }
                outputDataReceivedHandler += value;
            }
            remove
            {
                outputDataReceivedHandler -= value;
                if (outputDataReceivedHandler == null)
                {
                    process.OutputDataReceived -= Process_OutputDataReceived;
                }
            }
        }

        public bool EnableRaisingEvents
        {
            get { return process.EnableRaisingEvents; }
            set { process.EnableRaisingEvents = value; }
        }

        /// <summary>
        /// Process.ExitCode throws InvalidOperationException until the process has exited.
        /// </summary>
        public int ExitCode => process.ExitCode;

        public bool HasExited => process.HasExited;

        public int Id => process.Id;

        /// <summary>
        /// Available only when the start info redirects standard input; otherwise Process throws.
        /// </summary>
        public StreamWriter StandardInput => process.StandardInput;

        public StreamReader StandardOutput => process.StandardOutput;

        /// <summary>
        /// Starts reading standard error asynchronously; the lines then flow through
        /// ErrorDataReceived.
        /// </summary>
        public void BeginErrorReadLine()
        {
            process.BeginErrorReadLine();
        }

        public void BeginOutputReadLine()
        {
            process.BeginOutputReadLine();
        }

        public void CloseMainWindow()
        {
            process.CloseMainWindow();
        }

        public void Kill()
        {
            process.Kill();
        }

        public void Start()
        {
            // Starts the process from the StartInfo set on the Process, such as the one
            // ProcessFactory assigns.
            process.Start();
        }

        public void WaitForExit()
        {
            process.WaitForExit();
        }

        /// <summary>
        /// Returns false if the process is still running after the given milliseconds.
        /// </summary>
        public bool WaitForExit(int milliseconds)
        {
            return process.WaitForExit(milliseconds);
        }

        public void WaitForInputIdle()
        {
            process.WaitForInputIdle();
        }

        /// <summary>
        /// Forwards to WaitForInputIdle with a time limit; Process throws InvalidOperationException
        /// for a process that has no graphical interface.
        /// </summary>
        public void WaitForInput(int milliseconds)
        {
            process.WaitForInputIdle(milliseconds);
        }

        #endregion

        #region Events

        /// <summary>
        /// The relay target subscribed on the Process; the Process sender is dropped and the
        /// adapter is passed on instead.
        /// </summary>
        private void Process_Disposed(object sender, EventArgs e)
        {
            OnDisposed(e);
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnErrorDataReceived(e);
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            OnExited(e);
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            OnOutputDataReceived(e);
        }

        #endregion

        #region Event Helpers

        private void OnDisposed(EventArgs e)
        {
            // Copying the field first means a handler removed on another thread between the test
            // and the call cannot leave a null to invoke.
            var handler = disposedHandler;
            handler?.Invoke(this, e);
        }

        private void OnErrorDataReceived(DataReceivedEventArgs e)
        {
            var handler = errorDataReceivedHandler;
            handler?.Invoke(this, e);
        }

        private void OnExited(EventArgs e)
        {
            var handler = exitedHandler;
            handler?.Invoke(this, e);
        }

        private void OnOutputDataReceived(DataReceivedEventArgs e)
        {
            var handler = outputDataReceivedHandler;
            handler?.Invoke(this, e);
        }

        #endregion

        #region IDisposable Members

        private bool disposed;

        /// <summary>
        /// The disposed flag makes repeated Dispose calls do nothing; the public Dispose always
        /// passes true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    process.Dispose();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
