using System;

namespace Ralnovex.Common.Annotations
{
    /// <summary>
    /// Marks a class to be registered for the interfaces it implements by a container that scans
    /// for it. Nothing scans for it here: the controller creates these classes itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class AutomapInterfaceAttribute : Attribute
    {
    }
}
