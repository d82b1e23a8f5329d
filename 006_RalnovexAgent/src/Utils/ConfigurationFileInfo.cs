/*
 * Wraps the FileInfo for one configuration file path and answers the two questions the watcher
 * asks: the file's current write time, and whether its folder exists.
 */
using System;
using System.IO;


namespace Ralnovex.Agent.Utils
{
    public sealed class ConfigurationFileInfo : IConfigurationFileInfo
    {
        private readonly FileInfo configurationFileInfo;

        public ConfigurationFileInfo(string configurationFilePath)
        {
            if (configurationFilePath == null)
                throw new ArgumentNullException("configurationFilePath");

            // Path errors raised by FileInfo, such as illegal characters, are rethrown as
            // ArgumentException with the original as the inner exception.
            try
            {
                configurationFileInfo = new FileInfo(configurationFilePath);
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid configuration path.", "configurationFilePath", ex);
            }

            // A root path has no parent directory, which DirectoryName reports as null.
            if (configurationFileInfo.DirectoryName == null)
                throw new ArgumentException("Invalid configuration path.", "configurationFilePath");
        }

        public FileInfo FileInfo
        {
            get { return configurationFileInfo; }
        }


        public DateTime? GetLastWriteTimeUtc()
        {
            try
            {
                // FileInfo caches its attributes, so Refresh is needed to see the current state.
                // Null means the file is missing or could not be read.
                configurationFileInfo.Refresh();
                if (configurationFileInfo.Exists)
                    return configurationFileInfo.LastWriteTimeUtc;
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        public bool DirectoryExists()
        {
            return Directory.Exists(configurationFileInfo.DirectoryName);
        }
    }
}
