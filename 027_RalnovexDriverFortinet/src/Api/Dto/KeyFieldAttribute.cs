/*
 * Tags a class with one key field name; it applies only to classes and does not pass to
 * subclasses.
 */
using System;

namespace Ralnovex.Driver.Fortinet.Api.Dto
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class KeyFieldAttribute : Attribute
    {
        public string KeyField { get; }

        public KeyFieldAttribute(string keyField) {
            KeyField = keyField;
        }
    }
}
