/*
 * Provides a binary serialiser whose formatters resolve types through a
 * Pre77FrameworkSerializationBinder. Its constructor is private, so Default is the only instance.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using Ralnovex.Agent.Framework;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    public sealed class Pre77MessageBinarySerialiser : MessageBinarySerialiser
    {
        public static readonly Version Version77 = new Version(7, 7);
        private readonly Pre77FrameworkSerializationBinder binder;

        public static readonly Pre77MessageBinarySerialiser Default = new Pre77MessageBinarySerialiser();

        private Pre77MessageBinarySerialiser()
        {
            this.binder = new Pre77FrameworkSerializationBinder();
        }

        /// <summary>
        /// Every formatter built by the base class gets this same binder instance before it is
        /// returned.
        /// </summary>
        protected override BinaryFormatter CreateSerialiser()
        {
            var serialiser = base.CreateSerialiser();
            serialiser.Binder = this.binder;

            return serialiser;
        }
    }
}
