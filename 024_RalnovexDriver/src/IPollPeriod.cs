/*
 * Supplies a poll interval as a TimeSpan through a method.
 */
using System;

namespace Ralnovex.Driver
{
    public interface IPollPeriod
    {
        TimeSpan GetPollInterval();
    }
}
