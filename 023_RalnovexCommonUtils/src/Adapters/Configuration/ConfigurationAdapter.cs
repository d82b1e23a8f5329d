/*
 * Wraps a System.Configuration.Configuration and adds typed section lookup. GetSection<T>() reads
 * the section name from the DefaultSectionNameAttribute on T and passes it to
 * GetSection<T>(string), which fetches the section and checks its runtime type. Save writes the
 * wrapped configuration back.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace Ralnovex.Common.Utils.Adapters.Configuration
{
    [ExcludeFromCodeCoverage]
    public sealed class ConfigurationAdapter : IConfiguration
    {
        public ConfigurationAdapter(System.Configuration.Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            this.configuration = configuration;
        }

        #region IConfiguration Members

        public ConfigurationSection GetSection(string sectionName)
        {
            return configuration.GetSection(sectionName);
        }

        public T GetSection<T>()
            where T : ConfigurationSection
        {
            var type = typeof(T);
            // The attribute is declared with Inherited = false, so a subclass of a marked section
            // class needs its own attribute, or this throws.
            var attribute = type.GetCustomAttribute<DefaultSectionNameAttribute>();
            if (attribute == null)
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, "Configuration section of type '{0}' does not have a {1}.", type, nameof(DefaultSectionNameAttribute)));
            }

            return GetSection<T>(attribute.Name);
        }

        public T GetSection<T>(string sectionName)
            where T : ConfigurationSection
        {
            var section = configuration.GetSection(sectionName);

            // A section that is not present gives null rather than an exception.
            if (section == null)
            {
                return null;
            }

            // A section registered under this name with another type throws instead of returning
            // null, so a wrong type and a missing section can be told apart.
            if (!(section is T tSection))
            {
                throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, "Configuration section of type '{0}' is not assignable to type '{1}'", section.GetType(), typeof(T)));
            }

            return tSection;
        }

        public void Save()
        {
            configuration.Save();
        }

        #endregion

        #region Fields

        private readonly System.Configuration.Configuration configuration;

        #endregion
    }
}
