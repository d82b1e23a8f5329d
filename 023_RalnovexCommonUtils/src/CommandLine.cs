/*
 * Provides a configuration section that also serves as a command-line options object, with a
 * debugger switch and usage text built by reflection. Derived classes add properties marked with
 * ConfigurationProperty, Description and optionally Example. FormatUsage(Type) reads those
 * attributes to build the help text, and ShouldDisplayUsage tells whether the arguments ask for
 * it. ProcessOptions acts on the parsed values, and its ILog overload runs it before logging them.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;

namespace Ralnovex.Common.Utils
{
    /// <summary>
    /// Base class for command-line parsing configuration sections that mix the properties of <see cref="ConfigurationSection"/>
    /// and <see cref="ICommandLine"/>.
    /// </summary>
    public class CommandLine : ConfigurationSection, ICommandLine
    {
        /// <summary>
        /// Stored under the key "debugger" in the section's property bag, whose default of false is
        /// returned boxed and unboxed by the getter.
        /// </summary>
        [ConfigurationProperty("debugger", IsRequired = false, DefaultValue = false)]
        [Description("Specifies whether to attach the debugger if available")]
        public bool LaunchDebugger
        {
            get
            {
                return (bool)this["debugger"];
            }

            set
            {
                this["debugger"] = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="System.Configuration.ConfigurationSection"/>
        /// object is read-only.
        /// </summary>
        /// <returns>false to indicate that the <see cref="System.Configuration.ConfigurationSection"/> is not read-only.</returns>
        public override bool IsReadOnly()
        {
            // The setters write through the element indexer, which refuses writes to a read-only
            // element; returning false keeps them writable after loading.
            return false;
        }

        /// <summary>
        /// Processes command line options of the base class as appropriate in the typical interactive use case.
        /// </summary>
        public virtual void ProcessOptions()
        {
            // Debugger.Launch offers to attach a debugger only when the switch is on.
            if (this.LaunchDebugger)
            {
                System.Diagnostics.Debugger.Launch();
            }
        }

        /// <summary>
        /// Calls the parameterless overload first, so any override of it runs before logging; only
        /// the debugger option is logged here, and only when Info logging is enabled.
        /// </summary>
        public virtual void ProcessOptions(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }

            this.ProcessOptions();

            // Log settings
            if (log.IsInfoEnabled)
            {
                log.Info("Command line options:");
                log.InfoFormat("{0}: {1}", "debugger", this.LaunchDebugger);
            }
        }

        /// <summary>
        /// Supplies a sample value that is shown after "e.g." in the usage text; a null, empty or
        /// whitespace example throws ArgumentNullException.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property, Inherited = true)]
        public class ExampleAttribute : Attribute
        {
            public string Example { get; set; }

            public ExampleAttribute(string example)
            {
                if (string.IsNullOrWhiteSpace(example))
                {
                    throw new ArgumentNullException("example");
                }

                this.Example = example;
            }
        }

        /// <summary>
        /// Builds "/name &lt;description&gt; " followed by any optional markers and an example
        /// line; without a description the result is an empty string. For LaunchDebugger this gives
        /// "/debugger &lt;Specifies whether to attach the debugger if available&gt; (Optional)
        /// (Default = False) ".
        /// </summary>
        private static string FormatUsage(ConfigurationPropertyAttribute configAttribute, DescriptionAttribute descriptionAttribute = null, ExampleAttribute exampleAttribute = null)
        {
            if (configAttribute == null)
            {
                throw new ArgumentNullException("configAttribute");
            }

            var builder = new StringBuilder();
            if (descriptionAttribute != null)
            {
                builder.AppendFormat("/{0} <{1}> ", configAttribute.Name, descriptionAttribute.Description);
                if (!configAttribute.IsRequired)
                {
                    // A null default, a blank string or a plain object instance prints only
                    // "(Optional)"; any other default is shown with its value.
                    if (configAttribute.DefaultValue == null
                        || ((configAttribute.DefaultValue is string)
                        && string.IsNullOrWhiteSpace((string)configAttribute.DefaultValue))
                        || configAttribute.DefaultValue.GetType() == typeof(object))
                    {
                        builder.Append("(Optional) ");
                    }
                    else
                    {
                        builder.AppendFormat("(Optional) (Default = {0}) ", configAttribute.DefaultValue);
                    }
                }

                if (exampleAttribute != null && !string.IsNullOrWhiteSpace(exampleAttribute.Example))
                {
                    builder.AppendFormat("{0}e.g. /{1} {2}", Environment.NewLine, configAttribute.Name, exampleAttribute.Example);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Formats usage for command line parameters
        /// </summary>
        /// <param name="commandLineType">Type that defines command-line parameter</param>
        /// <returns>Usage string containing command line parameters</returns>
        public static string FormatUsage(Type commandLineType)
        {
            if (commandLineType == null)
            {
                throw new ArgumentNullException("commandLineType");
            }

            // Lists only public instance properties that carry both a ConfigurationProperty and a
            // Description attribute, in the order reflection returns them; with none, only the
            // heading is output.
            var output = new StringBuilder();
            var doubleNewLine = Environment.NewLine + Environment.NewLine;
            var attributesWithProperties = commandLineType.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                                               .Select(x => Tuple.Create(x.GetCustomAttribute<ConfigurationPropertyAttribute>(), x.GetCustomAttribute<DescriptionAttribute>(), x.GetCustomAttribute<ExampleAttribute>()))
                                               .Where(x => x.Item1 != null && x.Item2 != null).ToList();
            output.Append(Environment.NewLine + "Command line options:" + doubleNewLine);
            // Entries are separated by a blank line, with no separator before the first.
            if (attributesWithProperties.Any())
            {
                // Add first without newline separator
                output.Append(FormatUsage(attributesWithProperties[0].Item1, attributesWithProperties[0].Item2, attributesWithProperties[0].Item3));

                // Add remaining using newline separator as a prefix
                foreach (var attr in attributesWithProperties.Skip(1))
                {
                    output.Append(doubleNewLine + FormatUsage(attr.Item1, attr.Item2, attr.Item3));
                 }
            }

            return output.ToString();
        }

        /// <summary>
        /// True only when the first argument is exactly "/?"; a null or empty array gives false.
        /// </summary>
        public static bool ShouldDisplayUsage(string[] args)
        {
            return args != null && args.Length > 0 && args[0] == "/?";
        }
    }
}
