/*
 * Translates enum values to and from their wire names. The wire name is an EnumMember attribute's
 * Value where one is present, otherwise the member name. Both directions share one mapping per
 * enum type, built by reflection on first use and kept for the life of the process. TryGetEnumName
 * looks up by value, and TryGetEnumValue looks up by name, ignoring case.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Ralnovex.Driver.ThousandEyes.Api.V6.Serialization.Converters
{
    internal static class EnumUtil
    {
        /// <summary>
        /// GetOrAdd may run CreateMapping more than once under contention, but each run builds the
        /// same mapping, so either result works.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Mapping> mappings = new ConcurrentDictionary<Type, Mapping>();

        public static bool TryGetEnumName(Enum value, out string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Type type = value.GetType();
            Mapping mapping = mappings.GetOrAdd(type, CreateMapping);
            // An undefined value, such as an integer cast to the enum, is absent and returns
            // false.
            bool success = mapping.Names.TryGetValue(value, out name);
            return success;
        }

        public static bool TryGetEnumValue(string name, Type enumType, out object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                // Null or empty names throw instead of failing the lookup, so callers must check
                // for them first.
                throw new ArgumentNullException(nameof(name));
            }

            if (enumType == null)
            {
                throw new ArgumentNullException(nameof(enumType));
            }

            if (!enumType.IsEnum)
            {
                throw new ArgumentException("Type is not an enum type", nameof(enumType));
            }

            Mapping mapping = mappings.GetOrAdd(enumType, CreateMapping);
            // For example, a member marked [EnumMember(Value = "foo-bar")] is found by "FOO-BAR"
            // as well, because this dictionary ignores case.
            bool success = mapping.Values.TryGetValue(name, out value);
            return success;
        }

        private static Mapping CreateMapping(Type enumType)
        {
            Dictionary<object, string> names = new Dictionary<object, string>();
            Dictionary<string, object> values =
                new Dictionary<string, object>(
                    StringComparer
                        .OrdinalIgnoreCase);

            Array keyValues = Enum.GetValues(enumType);
            foreach (object key in keyValues)
            {
                string name = key.ToString();
                // Aliased members share one ToString name, so an alias resolves to the member info
                // of that name.
                MemberInfo memberInfo = enumType.GetMember(name).First();
                EnumMemberAttribute attribute = memberInfo.GetCustomAttribute<EnumMemberAttribute>(false);
                string mappedName = attribute != null ? attribute.Value : name;

                // Duplicate values from aliases, and duplicate mapped names, keep the first entry
                // instead of throwing.
                if (!names.ContainsKey(key))
                {
                    names.Add(key, mappedName);
                }

                if (!values.ContainsKey(mappedName))
                {
                    values.Add(mappedName, key);
                }
            }

            return new Mapping(names, values);
        }

        private class Mapping
        {
            public Mapping(IReadOnlyDictionary<object, string> names, IReadOnlyDictionary<string, object> values)
            {
                this.Names = names;
                this.Values = values;
            }

            public IReadOnlyDictionary<object, string> Names { get; }

            public IReadOnlyDictionary<string, object> Values { get; }
        }
    }
}
