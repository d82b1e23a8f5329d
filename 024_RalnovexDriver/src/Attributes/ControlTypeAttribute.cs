/*
 * Property attribute that holds a ControlType set by its constructor. Its members are annotated as
 * used implicitly.
 */
using System;
using Ralnovex.Driver.Dtos;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class ControlTypeAttribute : Attribute
    {
        public ControlType ControlType { get; set; }

        public ControlTypeAttribute(ControlType controlType)
        {
            ControlType = controlType;
        }
    }
}
