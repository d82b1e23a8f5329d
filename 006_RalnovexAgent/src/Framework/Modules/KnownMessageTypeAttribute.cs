/*
 * Marks a class or method as handling a message content type. TypeId returns that type when one is
 * set, so TypeDescriptor keeps one attribute per distinct type; without a type it falls back to
 * the default id.
 */
using System;

namespace Ralnovex.Agent.Framework.Modules
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class KnownMessageTypeAttribute : Attribute
    {
        /// <summary>
        /// HandlerSelector accepts this form only on methods, which are then keyed by their own
        /// parameter type.
        /// </summary>
        public KnownMessageTypeAttribute()
        {
        }

        public KnownMessageTypeAttribute(Type type)
        {
            Type = type;
        }

        public Type Type { get; private set; }

        public override object TypeId
        {
            get
            {
                if (Type != null)
                {
                    return Type;
                }

                return base.TypeId;
            }
        }
    }
}
