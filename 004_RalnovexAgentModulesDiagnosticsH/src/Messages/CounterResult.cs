using System;

namespace Ralnovex.Agent.Modules.Diagnostics.Messages
{
    /// <summary>
    /// A counter's value, or the exception that reading it raised. Serializable so the exception
    /// travels with it.
    /// </summary>
    [Serializable]
    public sealed class CounterResult
    {
        public CounterResult(int id, float value)
        {
            Id = id;
            Value = value;
        }

        public CounterResult(int id, Exception exception)
        {
            Id = id;
            Exception = exception;
        }

        public int Id { get; private set; }

        public float? Value { get; private set; }

        public Exception Exception { get; private set; }
    }
}
