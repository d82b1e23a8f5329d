/*
 * Hands out one shared formatter per wire format; each property creates its formatter on first
 * access and returns that same instance afterwards.
 */
using System;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
    public static class MessageFormatters
    {
        /// <summary>
        /// These fields are only ever set through LazyInitializer.EnsureInitialized. If two threads
        /// race on first access, both factories may run, but only one instance is stored and both
        /// threads get it.
        /// </summary>
        private static IMessageFormatter noneFormatter;
        private static IMessageFormatter stringFormatter;
        private static IMessageFormatter dataContractFormatter;
        private static IMessageFormatter binaryFormatter;

        /// <summary>
        /// Internal only, because the formatter it returns throws NotSupportedException from every
        /// member.
        /// </summary>
        internal static IMessageFormatter None
        {
            get { return LazyInitializer.EnsureInitialized(ref noneFormatter, () => new NoneMessageFormatter()); }
        }

        public static IMessageFormatter String
        {
            get { return LazyInitializer.EnsureInitialized(ref stringFormatter, () => new StringMessageFormatter()); }
        }

        public static IMessageFormatter DataContract
        {
            get { return LazyInitializer.EnsureInitialized(ref dataContractFormatter, () => new DataContractMessageFormatter()); }
        }

        public static IMessageFormatter Binary
        {
            get { return LazyInitializer.EnsureInitialized(ref binaryFormatter, () => new BinaryFormatter()); }
        }
    }
}
