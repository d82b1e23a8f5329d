/*
 * Describes a disposable text writer that writes lines and flushes output, each in a blocking and
 * a task-returning form.
 */
using System;

using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IStreamWriter : IDisposable
    {
        void Flush();

        Task FlushAsync();

        void WriteLine(string value);

        Task WriteLineAsync(string value);
    }
}
