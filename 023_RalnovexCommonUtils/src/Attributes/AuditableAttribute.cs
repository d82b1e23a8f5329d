/*
 * Marker attribute with no data; its presence on a property is all it carries.
 */
using System;

namespace Ralnovex.Common.Utils.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class AuditableAttribute : Attribute
    {
    }
}
