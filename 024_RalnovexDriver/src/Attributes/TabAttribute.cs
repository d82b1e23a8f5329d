/*
 * Property attribute with a tab name, order and root-user-only flag. These default to an empty
 * name, order zero and false.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class TabAttribute : Attribute
    {
        public TabAttribute(string name = "", int order = 0, bool isRootUserOnly = false)
        {
            IsRootUserOnly = isRootUserOnly;
            Name = name;
            Order = order;
        }

        public bool IsRootUserOnly { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
