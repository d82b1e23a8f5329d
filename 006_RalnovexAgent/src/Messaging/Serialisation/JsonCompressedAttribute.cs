/*
 * A marker attribute with no members, allowed only on classes and structs.
 */
using System;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class JsonCompressedAttribute : Attribute
    {
    }
}
