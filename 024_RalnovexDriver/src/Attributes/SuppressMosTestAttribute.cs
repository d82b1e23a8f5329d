/*
 * Marker class attribute. GetSuppressMosTest reports whether a type or any base class carries it.
 */
using System;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SuppressMosTestAttribute : Attribute
    {
        public static bool GetSuppressMosTest(Type type)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(SuppressMosTestAttribute), true) as SuppressMosTestAttribute;

            return attribute != null;
        }
    }
}
