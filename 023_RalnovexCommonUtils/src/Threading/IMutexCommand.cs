/*
 * Runs an action under a mutex with the given name and returns a bool.
 */
using System;

namespace Ralnovex.Common.Utils.Threading
{
    public interface IMutexCommand
    {
        bool ExecuteSingle(string mutexName, Action action);
    }
}
