/*
 * GetName returns the Name from this attribute on a type or its base classes. It returns an empty
 * string if the attribute is missing or its Name is null.
 */
using System;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ManufacturerAttribute : Attribute
    {
        public static string GetName(Type type)
        {
            var name = Attribute.GetCustomAttribute(type, typeof(ManufacturerAttribute), true) as ManufacturerAttribute;
            return name?.Name ?? string.Empty;
        }

        public string Name { get; set; }
    }
}
