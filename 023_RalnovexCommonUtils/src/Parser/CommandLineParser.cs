namespace Ralnovex.Common.Utils.Parser
{
    using System;
    using System.Configuration;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Converts a command line into a <see cref="ConfigurationElement" />.
    /// </summary>
    public static class CommandLineParser
    {
        /// <summary>
        /// Converts a command line into a <see cref="ConfigurationElement" />.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="ConfigurationElement" /> to return.</typeparam>
        /// <param name="args">The arguments.</param>
        /// <returns>A configuration element representing the arguments.</returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="args" /> is <see langword="null" />.</exception>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If a problem was encountered while converting the <see cref="System.String" />[] to a <see cref="ConfigurationElement" />.
        /// </exception>
        public static T Parse<T>(string[] args) where T : ConfigurationElement, new()
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            T configuration = new T();

            // true marks a fresh instance so missing arguments receive attribute defaults and
            // missing required ones throw.
            Parse(args, configuration, true);

            return configuration;
        }

        /// <summary>
        /// Converts a command line into a <see cref="ConfigurationElement" />.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <param name="configuration">The configuration to be populated.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If <paramref name="args" /> is <see langword="null" />.
        /// 
        /// Or
        /// 
        /// If <paramref name="configuration" /> is <see langword="null" />.
        /// </exception>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If a problem was encountered while converting the <see cref="System.String" />[] to a <see cref="ConfigurationElement" />.
        /// </exception>
        public static void Parse(string[] args, ConfigurationElement configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            // false leaves properties without an argument untouched, so values already in the
            // instance survive, and a missing required property is not reported.
            Parse(args, configuration, false);
        }

        /// <summary>
        /// Converts a <see cref="ConfigurationElement" /> to a command line.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>A command line arguments.</returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="configuration" /> is <see langword="null" />.</exception>
        public static IList<string> ToCommandLineArgs(this ConfigurationElement configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            List<string> arguments = new List<string>();

            foreach (ConfigurationProperty property in GetConfigurationProperties(configuration))
            {
                ValidateConfigurationProperty(property);

                // delta is the zero value of a value type, or null for a reference type, and
                // stands for "not set".
                object delta = property.Info.PropertyType.IsValueType ? Activator.CreateInstance(property.Info.PropertyType) : null;

                // Only write the argument if it is required, or is not equal to its default value
                if (property.Attribute.IsRequired || (property.Info.GetValue(configuration) != delta))
                {
                    string argument = "/" + property.Name;
                    object value = property.Info.GetValue(configuration);

                    // Special case for boolean values
                    // If the property is a boolean, then use the + or - shortcuts to specify whether it is true or false.
                    if (property.Info.PropertyType == typeof(bool))
                    {
                        // Booleans become /name+ or /name- with no separate value, which
                        // GetArguments reads back as True or False.
                        argument = (bool)value ? argument + "+" : argument + "-";
                        arguments.Add(argument);
                    }
                    else
                    {
                        // A null value converts to an empty string and is skipped below, so a
                        // non-boolean property with no value is left off the command line
                        // entirely.
                        string text = EscapeArgument(property.Converter.ConvertToInvariantString(value));

                        // Only write the argument if it has a value
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            arguments.Add(argument);
                            arguments.Add(text);
                        }
                    }
                }
            }

            return arguments;
        }

        /// <summary>
        /// Converts a <see cref="ConfigurationElement" /> to a command line.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>The equivalent command line.</returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="configuration" /> is <see langword="null" />.</exception>
        public static string ToCommandLineString(ConfigurationElement configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            IList<string> arguments = CommandLineParser.ToCommandLineArgs(configuration);

            // Escaping was done per value, so joining with single spaces keeps values that contain
            // spaces as one argument.
            return string.Join(" ", arguments);
        }

        /// <summary>
        /// Tries to converts a command line into a <see cref="ConfigurationElement" />.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="ConfigurationElement" /> to return.</typeparam>
        /// <param name="args">The arguments.</param>
        /// <param name="configuration">If <see langword="true" />, the configuration was sucessfully populated; otherwise, <see langword="false" />.</param>
        /// <returns>
        /// If <see langword="true" />, the configuration was sucessfully populated; otherwise, <see langword="false" />.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">If <paramref name="args" /> is <see langword="null" />.</exception>
        public static bool TryParse<T>(string[] args, out T configuration) where T : ConfigurationElement, new()
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            try
            {
                configuration = CommandLineParser.Parse<T>(args);

                return true;
            }
            catch (ConfigurationErrorsException)
            {
                configuration = default(T);

                return false;
            }
        }

        /// <summary>
        /// Converts a command line into a <see cref="ConfigurationElement" />.
        /// </summary>
        /// <param name="args">An array of arguments.</param>
        /// <param name="configuration">A configuration element.</param>
        /// <param name="created">Set to <see langword="true" /> if the <paramref name="configuration" /> was created.</param>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If a problem was encountered while converting the <see cref="System.String" />[] to a <see cref="ConfigurationElement" />.
        /// </exception>
        private static void Parse(string[] args, ConfigurationElement configuration, bool created)
        {
            // Convert the arguments to a dictionary of name/values.
            Dictionary<string, string> arguments = GetArguments(args);

            // Get the configuration properties of the target element.
            IEnumerable<ConfigurationProperty> properties = GetConfigurationProperties(configuration);

            // Set the property values for each command line argument.
            foreach (ConfigurationProperty property in properties)
            {
                SetProperty(property, configuration, arguments, created);
            }
        }

        /// <summary>
        /// Converts a string value for a property from a string value to a property type.
        /// </summary>
        /// <param name="property">A configuration property.</param>
        /// <param name="value">A string value.</param>
        /// <returns>The converted value.</returns>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If <paramref name="property"/> could not be converted.
        /// </exception>
        private static object ConvertValue(ConfigurationProperty property, string value)
        {
            try
            {
                return property.Converter.ConvertFromInvariantString(value);
            }
            catch (Exception ex)
            {
                // GetArguments turns /name+ and /name- into these strings, so a failing conversion
                // of exactly that text most likely came from a shortcut used on a non-boolean
                // property. An explicit value of "True" gets the same message.
                if ((value == bool.TrueString) || (value == bool.FalseString))
                {
                    string message = CommandLineParser.Format(
                        "A boolean shortcuts + or - cannot be used for property '{0}' because its type is '{1}' and not '{2}'",
                        property.Name,
                        property.Info.PropertyType,
                        typeof(bool));

                    throw new ConfigurationErrorsException(message, ex);
                }

                string errorMessage = CommandLineParser.Format(
                    "The type converter for '{0}', of type '{1}', cannot convert '{2}' to the destination type '{3}'",
                    property.Name,
                    property.Converter.GetType(),
                    value,
                    property.Info.PropertyType);

                throw new ConfigurationErrorsException(errorMessage, ex);
            }
        }

        /// <summary>
        /// Escapes the argument.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <returns>The argument, correctly formatted for use as a command line argument.</returns>
        private static string EscapeArgument(string argument)
        {
            bool quoteAppended = false;
            // Doubling the length leaves room for a backslash before every character without
            // growing the buffer.
            StringBuilder text = new StringBuilder(argument.Length * 2);
            int backslashes = 0;

            foreach (var ch in argument)
            {
                switch (ch)
                {
                    // These characters make the whole value quoted; the wrapping quotes are added
                    // at the end so they are not themselves escaped. For example, a b becomes "a
                    // b" and c"d becomes c\"d.
                    case ' ':
                    case '<':
                    case '>':
                    case '|':
                        quoteAppended = true;
                        break;
                    case '"':
                        text.Append('\\', backslashes + 1);
                        break;
                    default:
                        break;
                }

                backslashes = ch == '\\' ? backslashes + 1 : 0;
                text.Append(ch);
            }

            if (quoteAppended)
            {
                text.Insert(0, '"');
                text.Append('\\', backslashes);
                text.Append('"');
            }

            return text.ToString();
        }

        /// <summary>
        /// Formats the specified format with the invariant culture and then uses the result as the format string.
        /// </summary>
        /// <param name="format">The format string.</param>
        /// <param name="args">The format arguments.</param>
        /// <returns>The resulting formatted string.</returns>
        private static string Format(string format, params object[] args)
        {
            // With no format arguments an empty string is returned instead of the format, so a
            // call without placeholders produces an empty message.
            if ((args == null) || (args.Length == 0))
            {
                return string.Empty;
            }

            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Gets the arguments.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>The argument name/value pairs.</returns>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If an argument is not in the right format.
        /// 
        /// Or
        /// 
        /// If there are not enough command line arguments.
        /// </exception>
        private static Dictionary<string, string> GetArguments(IList<string> args)
        {
            var arguments = new Dictionary<string, string>();

            // this regex will capture '/name', '/name+', '/name-', '\name', '\name+' and '\name-'...
            Regex pattern = new Regex(@"^[/|\\]\w+[\+|-]{0,1}$");

            // find the first match, this stops the user from accidently puting junk before the first argument
            // for example 'clrhost.exe /target helloworld.exe' could return clrhost.exe as a value for /assembly if looking
            // for the first match.
            int i = -1;
            for (var j = 0; j < args.Count; j++)
            {
                var s = args[j];
                if (pattern.IsMatch(s))
                {
                    // Arguments before the first key are ignored; see the example above.
                    i = j;
                    break;
                }
            }

            // not found, there are no arguments
            if (i < 0)
            {
                return arguments;
            }

            while (i < args.Count)
            {
                string key = args[i];

                // make sure the key matches the correct pattern
                if (!pattern.IsMatch(key))
                {
                    var message = Format(
                        "The argument key '{0}' is not in a valid format. The argument key should be in the format [\\|/][Key_Name].",
                        key);

                    throw new ConfigurationErrorsException(message);
                }

                // Keys are case-sensitive and must match the property name exactly. A repeated key
                // makes Dictionary.Add throw ArgumentException, not a configuration error.
                key = key.Substring(1);

                // special handling for booleans. If the argument is in the form '/name+' or '/name-' then we don't actually
                // look for a value, we assume boolean and set to true/false.
                switch (key.Substring(key.Length - 1))
                {
                    case "+":
                        arguments.Add(key.Substring(0, key.Length - 1), bool.TrueString);
                        i++;
                        continue;
                    case "-":
                        arguments.Add(key.Substring(0, key.Length - 1), bool.FalseString);
                        i++;
                        continue;
                    default:
                        i++;

                        if (i >= args.Count)
                        {
                            throw new ConfigurationErrorsException("The number of command line arguments is incorrect. There is not a matching number of argument keys to values.");
                        }

                        break;
                }

                // get the value
                string value = args[i];

                // add the name/value pair
                arguments.Add(key, value);

                // move to next command line argument
                i++;
            }

            return arguments;
        }

        /// <summary>
        /// Gets the configuration properties.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>A list of configuration properties.</returns>
        private static IEnumerable<ConfigurationProperty> GetConfigurationProperties(ConfigurationElement configuration)
        {
            // Sorting by CLR name gives a stable argument order for ToCommandLineArgs no matter
            // how reflection orders the properties.
            return configuration.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<ConfigurationPropertyAttribute>() != null)
                .OrderBy(p => p.Name)
                .Select(p => new ConfigurationProperty(p, p.GetCustomAttribute<ConfigurationPropertyAttribute>()));
        }

        /// <summary>
        /// Sets a configuration element property on a <see cref="ConfigurationElement" /> instance.
        /// </summary>
        /// <param name="property">A configuration property.</param>
        /// <param name="configuration">A configuration instance.</param>
        /// <param name="arguments">Argument names and values.</param>
        /// <param name="created">
        /// <para>
        /// If <see langword="true" />, uses the default value for the property if needed. If <see langword="false"/>, leaves the property alone unless a value is specified on the command line.
        /// </para>
        /// <para>
        /// This is important because obscure behavior can occur if you use the same <see cref="ConfigurationElement"/> instance
        /// and use the default values repeatedly instead of using the value currently in the instance.
        /// </para>
        /// </param>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If <paramref name="property"/> could not be set.
        /// </exception>
        private static void SetProperty(
            ConfigurationProperty property,
            ConfigurationElement configuration,
            IReadOnlyDictionary<string, string> arguments,
            bool created)
        {
            string value;

            bool found = arguments.TryGetValue(property.Name, out value);

            if (found)
            {
                SetPropertyValue(property, value, configuration);
            }
            else
            {
                // When no argument is present on an existing instance, nothing is touched, so
                // repeated parses into the same instance do not reset earlier values.
                if (created)
                {
                    // By default, arguments are not required
                    SetPropertyDefaultValue(property, configuration);
                }
            }
        }

        /// <summary>
        /// Sets the default value for a configuration element property on a <see cref="ConfigurationElement"/> instance.
        /// </summary>
        /// <param name="property">A configuration property.</param>
        /// <param name="configuration">A configuration instance.</param>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If <paramref name="property"/> could not be set.
        /// 
        /// Or
        /// 
        /// If the target property is <see cref="ConfigurationPropertyAttribute.IsRequired"/> is <see langword="true"/> and the
        /// value is not specified.
        /// </exception>
        private static void SetPropertyDefaultValue(ConfigurationProperty property, ConfigurationElement configuration)
        {
            object value;

            if (property.Attribute.IsRequired)
            {
                string message = Format("The configuration property '{0}' does not have a value specified in the command line.", property.Name);

                throw new ConfigurationErrorsException(message);
            }

            value = property.Attribute.DefaultValue;

            // A DefaultValue of a bare object, which is not set by the caller, is skipped so the
            // property keeps its current value; a null default is skipped too.
            if ((value != null) && (value.GetType() != typeof(object)))
            {
                string stringvalue = value as string;

                if (stringvalue != null)
                {
                    // String defaults are run through the converter so that, for example, "5"
                    // becomes an int; non-string defaults are assigned as they are and must
                    // already match the property type.
                    value = ConvertValue(property, stringvalue);
                }

                property.Info.SetValue(configuration, value);
            }
        }

        /// <summary>
        /// Sets the value for a configuration element property on a <see cref="ConfigurationElement"/> instance.
        /// </summary>
        /// <param name="property">A configuration property.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <param name="configuration">A configuration instance.</param>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If <paramref name="property"/> could not be set.
        /// </exception>
        /// <remarks>
        /// Complex properties, such as collections, are ignored.
        /// </remarks>
        private static void SetPropertyValue(ConfigurationProperty property, string propertyValue, ConfigurationElement configuration)
        {
            ValidateConfigurationProperty(property);

            // Now, set the value... 
            object value = ConvertValue(property, propertyValue);
            property.Info.SetValue(configuration, value);
        }

        /// <summary>
        /// Validates that the configuration property can be set by the command line parser.
        /// </summary>
        /// <param name="property">A configuration property.</param>
        /// <exception cref="System.Configuration.ConfigurationErrorsException">
        /// If the configuration property is not readable.
        /// 
        /// Or
        /// 
        /// If the configuration property is not writeable.
        /// 
        /// Or
        /// 
        /// If the configuration property is indexed.
        /// 
        /// Or
        /// 
        /// If the configuration property is a collection.
        /// </exception>
        private static void ValidateConfigurationProperty(ConfigurationProperty property)
        {
            if (!property.Info.CanRead)
            {
                throw new ConfigurationErrorsException(CommandLineParser.Format("The configuration property '{0}' is not readable.", property.Name));
            }

            if (!property.Info.CanWrite)
            {
                throw new ConfigurationErrorsException(CommandLineParser.Format("The configuration property '{0}' is not writeable.", property.Name));
            }

            if (property.Info.GetIndexParameters().Length > 0)
            {
                throw new ConfigurationErrorsException(CommandLineParser.Format("The configuration property '{0}' is an indexed property, which is not supported.", property.Name));
            }

            // This only rejects types IEnumerable can be assigned to, meaning IEnumerable itself
            // or object, not List<T> or string; those are left to the converter check.
            if (property.Info.PropertyType.IsAssignableFrom(typeof(System.Collections.IEnumerable)))
            {
                throw new ConfigurationErrorsException(CommandLineParser.Format("The configuration property '{0}' is an enumerable type, which is not supported.", property.Name));
            }
        }

        /// <summary>
        /// Represents a <see cref="System.Configuration.ConfigurationProperty" />.
        /// </summary>
        private sealed class ConfigurationProperty
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ConfigurationProperty" /> class.
            /// </summary>
            /// <param name="info">The property info.</param>
            /// <param name="attribute">The configuration property attribute.</param>
            /// <exception cref="System.ArgumentNullException">
            /// If <paramref name="info" /> is <see langword="null" />.
            /// 
            /// Or
            /// 
            /// If <paramref name="attribute" /> is <see langword="null" />.
            /// </exception>
            public ConfigurationProperty(PropertyInfo info, ConfigurationPropertyAttribute attribute)
            {
                if (info == null)
                {
                    throw new ArgumentNullException("info");
                }

                if (attribute == null)
                {
                    throw new ArgumentNullException("attribute");
                }

                this.Info = info;
                this.Attribute = attribute;
                // The attribute's name, when given, is the command-line key; otherwise the CLR
                // property name is used.
                this.Name = string.IsNullOrEmpty(attribute.Name) ? info.Name : attribute.Name;
                // The converter is resolved eagerly, so listing the properties throws for a
                // property whose converter cannot read strings, even when no argument names it.
                this.Converter = GetConverter(info);
            }

            /// <summary>
            /// Gets the attribute.
            /// </summary>
            /// <value>The attribute.</value>
            public ConfigurationPropertyAttribute Attribute
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the converter.
            /// </summary>
            /// <value>The converter.</value>
            public TypeConverter Converter
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the name of the property.
            /// </summary>
            /// <value>The name of the property.</value>
            public string Name
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the property info.
            /// </summary>
            /// <value>The property info.</value>
            public PropertyInfo Info
            {
                get;
                private set;
            }

            /// <summary>
            /// Gets the type converter for a property.
            /// </summary>
            /// <param name="info">The the property info.</param>
            /// <returns>A type converter.</returns>
            /// <exception cref="System.Configuration.ConfigurationErrorsException">
            /// If the type converter cannot convert from a <see cref="System.String" />.
            /// </exception>
            private static TypeConverter GetConverter(PropertyInfo info)
            {
                TypeConverterAttribute typeConverterAttribute = info.GetCustomAttribute<TypeConverterAttribute>();

                TypeConverter typeConverter = typeConverterAttribute != null ?
                    GetConverter(typeConverterAttribute, info) :
                    TypeDescriptor.GetConverter(info.PropertyType);

                if (!typeConverter.CanConvertFrom(typeof(string)))
                {
                    throw new ConfigurationErrorsException(CommandLineParser.Format("The type converter for '{0}', of type '{1}', cannot convert from a string value.", info.Name, typeConverter.GetType()));
                }

                return typeConverter;
            }

            /// <summary>
            /// Gets the type converter for a property.
            /// </summary>
            /// <param name="attribute">The type converter attribute.</param>
            /// <param name="info">The property info.</param>
            /// <returns>A type converter.</returns>
            /// <exception cref="System.Configuration.ConfigurationErrorsException">
            /// If the type converter type of <paramref name="attribute"/> could not be found.
            /// 
            /// Or
            /// 
            /// If the type specified for type converter on property is not a type converter.
            /// </exception>
            private static TypeConverter GetConverter(TypeConverterAttribute attribute, PropertyInfo info)
            {
                // Type.GetType without an assembly-qualified name only searches the calling
                // assembly and core library, so converters in other assemblies need a fully
                // qualified name.
                Type converterType = Type.GetType(attribute.ConverterTypeName);

                if (converterType == null)
                {
                    throw new ConfigurationErrorsException(CommandLineParser.Format("TypeConverter type for property '{0}' could not be found.", info.Name));
                }

                // The converter type must have a public parameterless constructor, or Activator
                // throws MissingMethodException instead of a configuration error.
                TypeConverter converter = Activator.CreateInstance(converterType) as TypeConverter;

                if (converter == null)
                {
                    throw new ConfigurationErrorsException(CommandLineParser.Format("Type specified for type converter on property '{0}' is not a type converter.", info.Name));
                }

                return converter;
            }
        }
    }
}
