/*
 * Exposes collected exceptions: whether any exist, the full list, and a string of thread
 * exceptions that can optionally clear them.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.WindowsEventLogging
{
    public interface IWinEventException
    {
        bool HasExceptions { get; }

        string GetThreadExceptionsString(bool clear);

        IList<Exception> FullExceptionList { get; }
    }
}
