/*
 * Property attribute holding an HTML class string, which is set through the constructor.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class HtmlClassAttribute : Attribute
    {
        public HtmlClassAttribute(string htmlClass)
        {
            HtmlClass = htmlClass;
        }

        public string HtmlClass { get; set; }
    }
}
