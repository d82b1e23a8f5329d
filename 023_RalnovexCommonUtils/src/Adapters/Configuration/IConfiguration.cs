using System.Configuration;

namespace Ralnovex.Common.Utils.Adapters.Configuration
{
    public interface IConfiguration
    {
        ConfigurationSection GetSection(string sectionName);

        T GetSection<T>() where T : ConfigurationSection;

        T GetSection<T>(string sectionName) where T : ConfigurationSection;

        void Save();
    }
}
