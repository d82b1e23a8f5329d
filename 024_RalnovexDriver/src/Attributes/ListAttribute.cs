/*
 * Class attribute with a single integer Order, which is zero when not set.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class ListAttribute : Attribute
    {
        public int Order { get; set; }
    }
}
