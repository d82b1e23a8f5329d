using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// A dictionary to hold the value names of the enumeration type
    /// </summary>
    /// <typeparam name="T">The type of the enumeration</typeparam>
    public class EnumNameCache<T>
        where T : Enum
    {
        /// <summary>
        /// Indiciates whether the cache should use the DisplayAttribute names
        /// </summary>
        private readonly bool useDisplayName;

        /// <summary>
        /// The cache to hold the names
        /// </summary>
        private readonly Dictionary<T, string> cache = new Dictionary<T, string>();

        /// <summary>
        /// Initializes a new instance of the EnumNameCache class.
        /// </summary>
        /// <param name="useDisplayName">Whether to use the DisplayAttribute</param>
        public EnumNameCache(bool useDisplayName = false)
        {
            this.useDisplayName = useDisplayName;
        }

        /// <summary>
        /// Get the name of the enumeration
        /// </summary>
        /// <param name="value">The enumeration value</param>
        /// <returns>The name of the value stored in the dictionary</returns>
        public string GetEnumName(T value)
        {
            // The cache uses a plain Dictionary with no locking, so one instance should not be
            // shared across threads that write.
            if (!this.cache.ContainsKey(value))
            {
                string name = null;
                if (this.useDisplayName)
                {
                    // Flag combinations or undefined values have no matching member, so they fall
                    // back to Enum.GetName, which may return null.
                    var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
                    var attribute = member?.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false).FirstOrDefault() as System.ComponentModel.DataAnnotations.DisplayAttribute;

                    name = attribute?.Name;
                }

                // An empty display name also falls back to the enum member name.
                if (string.IsNullOrEmpty(name))
                {
                    name = Enum.GetName(typeof(T), value);
                }

                this.cache[value] = name;
            }

            return this.cache[value];
        }
    }
}
