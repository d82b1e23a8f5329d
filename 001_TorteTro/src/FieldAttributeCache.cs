namespace TorteTro
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Caches <see cref="FieldAttribute"/> instances.
    /// </summary>
    internal static class FieldAttributeCache
    {
        /// <summary>
        /// The cache is built once during type initialization and only read afterwards, so lookups
        /// need no locking.
        /// </summary>
        private static readonly Dictionary<FieldType, FieldAttribute> cache = CreateCache();

        /// <summary>
        /// Gets the attribute with the specified field <see cref="FieldType"/>.
        /// </summary>
        /// <param name="fieldType">The field type to look up.</param>
        /// <exception cref="KeyNotFoundException"><paramref name="fieldType"/> could not be found.</exception>
        public static FieldAttribute GetAttribute(FieldType fieldType)
        {
            FieldAttribute attribute;
            if (!cache.TryGetValue(fieldType, out attribute))
            {
                throw new KeyNotFoundException("Attribute not found for the field type: " + fieldType);
            }

            return attribute;
        }

        /// <summary>
        /// Attempt to retrieve a field attribute given an associated <see cref="FieldType"/>.
        /// </summary>
        /// <param name="fieldType">The field type to look up.</param>
        /// <param name="attribute">The <see cref="FieldAttribute"/> that describes the field.</param>
        /// <returns><see langword="true"/> if the attribute was found or <see langword="false"/> if the attribute could not be found.</returns>
        public static bool TryGetAttribute(FieldType fieldType, out FieldAttribute attribute) =>
            cache.TryGetValue(fieldType, out attribute);

        /// <summary>
        /// Creates the dictionary cache of field attributes.
        /// </summary>
        /// <returns>The cache.</returns>
        private static Dictionary<FieldType, FieldAttribute> CreateCache()
        {
            var result = new Dictionary<FieldType, FieldAttribute>(150);
            var type = typeof(FieldType);

            // Each public static field of the enum is one enum member, and its FieldAttribute
            // supplies the mapping and units.
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var field in fields)
            {
                var key = (FieldType)field.GetValue(null);
                var attribute = field.GetCustomAttribute<FieldAttribute>();

                // Members without the attribute are left out, so TryGetAttribute returns false for
                // them and DataValue treats them as raw bytes.
                if (attribute != null)
                {
                    // Add throws if two enum members share the same value and both carry the
                    // attribute, which would make the type initializer fail.
                    result.Add(key, attribute);
                }
            }

            return result;
        }
    }
}
