/*
 * Marker attribute for classes that carries no data. The JetBrains annotation marks tagged classes
 * and their members as used implicitly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class AutoDiscoveredAttribute : Attribute
    {
    }
}
