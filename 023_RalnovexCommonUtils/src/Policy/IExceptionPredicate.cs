/*
 * Decides whether a given exception matches, for use inside this assembly only.
 */
using System;

namespace Ralnovex.Common.Utils.Policy
{
    internal interface IExceptionPredicate
    {
        bool Matches(Exception exception);
    }
}
