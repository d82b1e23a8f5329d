using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Text;
using Ralnovex.Agent.Modules.Poller.Contracts;
using Ralnovex.Common.Utils.Adapters.IO;
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Writes settings to an .ini file for use with the poller.
    /// </summary>
    internal sealed class IniFileSettingsWriter : ISettingsWriter
    {
        private readonly IFileStreamFactory fileStreamFactory;
        private readonly IDirectoryInfoFactory directoryInfoFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="IniFileSettingsWriter"/> class using the specified settings.
        /// </summary>
        /// <param name="fileStreamFactory">The file stream factory.</param>
        /// <param name="directoryInfoFactory">The directory information factory.</param>
        public IniFileSettingsWriter(IFileStreamFactory fileStreamFactory, IDirectoryInfoFactory directoryInfoFactory )
        {
            if (fileStreamFactory == null)
                throw new ArgumentNullException("fileStreamFactory");
            if (directoryInfoFactory == null)
                throw new ArgumentNullException("directoryInfoFactory");

            this.fileStreamFactory = fileStreamFactory;
            this.directoryInfoFactory = directoryInfoFactory;
        }

        /// <summary>
        /// Writes the poller configuration settings to the specified path.
        /// </summary>
        /// <param name="path">The path to write the settings to.</param>
        /// <param name="settings">The poller configuration settings to write.</param>
        public void Write(string path, IEnumerable<ConfigurationSetting> settings)
        {
            // The settings are materialized once, so validation and writing see the same items and
            // the source is enumerated only once.
            var settingList = settings.ToList();

            // All invalid settings are collected, so the exception lists every bad entry. Nothing
            // is written if any setting is invalid.
            var invalidSettings = settingList.Where(setting => !IsValidSetting(setting)).Select(invalidSetting => new ValidationException("The setting is not valid - name: '" + invalidSetting.Name + "' value: '" + invalidSetting.Value + "'")).ToList();
            if (invalidSettings.Count > 0)
                throw new AggregateException("The poller settings contain invalid settings:", invalidSettings);

            // The folder is created first because opening a file in a missing folder fails.
            var directory = Path.GetDirectoryName(path);
            var directoryInfo = this.directoryInfoFactory.Create(directory);
            if (!directoryInfo.Exists)
                directoryInfo.Create();

            // OpenOrCreate keeps any existing content, which is why the stream is truncated below.
            // FileShare.None keeps others out while the file is written.
            using (var fileStream = this.fileStreamFactory.Create(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None))
            using (var streamWriter = new StreamWriter(fileStream, Encoding.ASCII))
            {
                // Without truncation, a shorter file would keep the old tail. For example, 60 new
                // bytes over 100 old bytes would leave the last 40 old bytes.
                if (fileStream.Length > 0)
                {
                    fileStream.Position = 0;
                    fileStream.SetLength(0);
                }

                // Each line is "Name=Value". With ASCII encoding, non-ASCII characters are written
                // as '?'.
                foreach (var parameter in settingList)
                    streamWriter.WriteLine(parameter.Name + "=" + parameter.Value);
            }
        }

        /// <summary>
        /// A null setting, or a name or value that is empty or whitespace, is rejected.
        /// </summary>
        private static bool IsValidSetting(ConfigurationSetting setting)
        {
            return (setting != null && !String.IsNullOrWhiteSpace(setting.Name) && !String.IsNullOrWhiteSpace(setting.Value));
        }
    }
}
