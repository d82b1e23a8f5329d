/*
 * Adds a typed GetValue to SerializationInfo that fetches a named entry and casts it to T,
 * rejecting a null info.
 */
using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Framework
{
    internal static class SerializationExtensions
    {
        public static T GetValue<T>(this SerializationInfo info, string name)
        {
            if (info == null)
            {
                throw new ArgumentNullException(paramName: nameof(info));
            }

            return (T)info.GetValue(name, typeof(T));
        }
    }
}
