/*
 * Property attribute with a section name, description, image name and order. Every argument is
 * optional: the strings default to empty and the order defaults to zero.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class SectionAttribute : Attribute
    {
        public SectionAttribute(string name = "", string description = "", string imageName = "", int order = 0)
        {
            Name = name;
            Description = description;
            ImageName = imageName;
            Order = order;
        }

        public string Description { get; set; }

        public string ImageName { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
