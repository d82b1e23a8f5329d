/*
 * Marks a configuration section class with the name that ConfigurationAdapter.GetSection<T>()
 * looks it up by; one per class, not inherited.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Common.Utils.Adapters.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    [ExcludeFromCodeCoverage]
    public sealed class DefaultSectionNameAttribute : Attribute
    {
        public DefaultSectionNameAttribute(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Whitespace-only names pass; only null and empty names are rejected.
            if (name.Length == 0)
            {
                throw new ArgumentException($"{nameof(name)} cannot be an empty string", nameof(name));
            }

            this.name = name;
        }

        public string Name => name;

        private readonly string name;
    }
}
