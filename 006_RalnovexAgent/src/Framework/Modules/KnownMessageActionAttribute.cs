/*
 * Marks a class or method as handling a destination action and may be applied several times.
 * TypeId returns the action, so TypeDescriptor keeps attributes with different actions apart
 * instead of collapsing them into one.
 */
using System;

namespace Ralnovex.Agent.Framework.Modules
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class KnownMessageActionAttribute : Attribute
    {
        public KnownMessageActionAttribute(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }

        public override object TypeId
        {
            get
            {
                if (Action != null)
                {
                    return Action;
                }

                return base.TypeId;
            }
        }
    }
}
