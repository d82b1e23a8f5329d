/*
 * Serializable response holding a watch configuration collection. Both constructors reject null,
 * and the list overload wraps the given list in a WatchConfigurationCollection.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Framework.Modules.Messages {
    [Serializable]
    public class WatchConfigurationResponse<T> where T : class {
        public WatchConfigurationResponse(IList<T> configuration) :
            this(CreateCollection(configuration)) {
        }

        public WatchConfigurationResponse(WatchConfigurationCollection<T> configuration) {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public WatchConfigurationCollection<T> Configuration { get; private set; }

        /// <summary>
        /// A static helper, so the null check runs before chaining to the collection constructor.
        /// </summary>
        private static WatchConfigurationCollection<T> CreateCollection(IList<T> configuration) {
            if (configuration == null) {
                throw new ArgumentNullException("configuration");
            }

            return new WatchConfigurationCollection<T>(configuration);
        }
    }
}
