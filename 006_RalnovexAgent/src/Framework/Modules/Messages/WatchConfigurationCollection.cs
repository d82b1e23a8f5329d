/*
 * Read-only, serializable list of watch configurations that wraps, rather than copies, a caller's
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralnovex.Agent.Framework.Modules.Messages {
    [Serializable]
    public class WatchConfigurationCollection<T> : ReadOnlyCollection<T> where T : class {
        /// <summary>
        /// A shared empty instance; Shutdown passes it so that every running watch is stopped.
        /// </summary>
        private static readonly WatchConfigurationCollection<T> empty = new WatchConfigurationCollection<T>(new List<T>());

        public WatchConfigurationCollection(IList<T> list)
            : base(list) {
        }

        public static WatchConfigurationCollection<T> Empty => empty;
    }
}
