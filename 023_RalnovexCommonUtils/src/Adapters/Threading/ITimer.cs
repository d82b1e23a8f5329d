/*
 * Describes a disposable timer whose due time and period can be changed, with a dispose variant
 * that takes a wait handle.
 */
using System;

using System.Threading;

namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public interface ITimer : IDisposable
    {
        bool Change(TimeSpan dueTime, TimeSpan period);

        bool DisposeHandle(WaitHandle notifyObject);
    }
}
