/*
 * Describes a disposable text reader that reads single lines asynchronously or all remaining text
 * at once, and reports end of stream.
 */
using System;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IStreamReader : IDisposable
    {
        Task<string> ReadLineAsync();

        string ReadToEnd();

        bool EndOfStream { get; }
        void Close();
    }

}
