/*
 * Persists one configuration object of type T as JSON in a single file at a fixed path, using
 * injected factories for the directory and the file streams. Save writes the whole object after
 * making sure the parent directory exists. Load reads the file, deserializes it and rejects a null
 * result. TryLoad wraps Load so that a missing or unreadable file yields false and the default
 * value instead of an exception.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.IO;

    using Ralnovex.Common.Utils.Adapters.IO;

    using log4net;
    using Newtonsoft.Json;

    public sealed class ConfigurationRepository<T> : IConfigurationRepository<T>
    {
        private readonly IDirectoryInfoFactory directoryInfoFactory;

        private readonly IFileStreamFactory fileStreamFactory;

        /// <summary>
        /// Shared by every instance of the same closed generic type; only TryLoad writes to it.
        /// </summary>
        private static ILog log = LogManager.GetLogger(typeof(ConfigurationRepository<T>));

        private readonly string path;

        public ConfigurationRepository(
            string path,
            IFileStreamFactory fileStreamFactory,
            IDirectoryInfoFactory directoryInfoFactory)
        {
            this.path = path ?? throw new ArgumentNullException("path");
            this.fileStreamFactory = fileStreamFactory ?? throw new ArgumentNullException("fileStreamFactory");
            this.directoryInfoFactory = directoryInfoFactory ?? throw new ArgumentNullException("directoryInfoFactory");
        }

        public void Save(T configuration)
        {
            //ensure directory exists
            var dir = Path.GetDirectoryName(this.path);
            var directoryInfo = this.directoryInfoFactory.Create(dir);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
   
            var serialized = JsonConvert.SerializeObject(configuration);

            using (var fileStream = this.fileStreamFactory.Create(
                this.path,
                FileMode.OpenOrCreate,
                FileAccess.Write,
                FileShare.None))
            using (var writer = new StreamWriter(fileStream))
            {
                // OpenOrCreate keeps any old content, so the file is truncated before writing.
                // Otherwise a shorter document leaves the tail of the previous one: 80 new bytes
                // over 120 old bytes would leave 40 stale bytes and invalid JSON.
                if (fileStream.Length > 0)
                {
                    fileStream.Position = 0;
                    fileStream.SetLength(0);
                }

                writer.Write(serialized);
                writer.Flush();
            }
        }

        public T Load()
        {
            string serialized;

            using (var fileStream = this.fileStreamFactory.Create(
            this.path,
            FileMode.Open,
            FileAccess.Read,
            FileShare.None))
            using (var reader = new StreamReader(fileStream))
            {
                serialized = reader.ReadToEnd();
            }

            var result = JsonConvert.DeserializeObject<T>(serialized);
            // A null result, such as from a file holding the JSON literal null, becomes an
            // exception, so Load either returns a non-null configuration or throws.
            if (result == null)
            {
                throw new NullReferenceException("Retrieved null configuration from file");
            }

            return result;
        }

        public bool TryLoad(out T configuration)
        {
            // Checks the disk directly rather than through the file stream factory; a missing file
            // returns false without logging, while any other failure is logged.
            if (!File.Exists(this.path))
            {
                configuration = default(T);
                return false;
            }

            try
            {
                configuration = this.Load();
                return true;
            }
            catch (Exception exception)
            {
                log.Error("Failed to load configuration", exception);
                configuration = default(T);
                return false;
            }
        }
    }
}
