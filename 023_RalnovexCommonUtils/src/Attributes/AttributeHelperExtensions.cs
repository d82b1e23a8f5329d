/*
 * Reports whether a public property of an object, found by name, carries an attribute of a given
 * type.
 */
using System;
using System.Linq;

namespace Ralnovex.Common.Utils.Attributes
{
    public static class AttributeHelperExtensions
    {
        public static bool HasAttribute<TAttribute>(this object model, string propertyName)
            where TAttribute : Attribute
        {
            // Both arguments are checked before reflection runs; a blank name fails with an
            // out-of-range error.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentOutOfRangeException(nameof(propertyName));
            }

            // An unknown property name gives null at this step and therefore false. Attributes
            // inherited from base declarations are not counted.
            var attribute = model.GetType().GetProperty(propertyName)
                ?.GetCustomAttributes(typeof(TAttribute), false).FirstOrDefault();
            return attribute != null;
        }
    }
}
