/*
 * Watches one configuration path and raises Changed and Deleted. It is opened asynchronously and
 * closed synchronously.
 */
using System;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Utils {
    public interface IConfigurationFileWatcher {
        event EventHandler Changed;
        event EventHandler Deleted;
        string Path { get; }
        void Close();
        Task Open();
    }
}
