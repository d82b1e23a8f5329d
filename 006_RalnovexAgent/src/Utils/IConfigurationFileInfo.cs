/*
 * Configuration file details: its FileInfo, a nullable last write time in UTC, and whether its
 * directory exists.
 */
using System;
using System.IO;

namespace Ralnovex.Agent.Utils {
    public interface IConfigurationFileInfo {
        FileInfo FileInfo { get; }
        DateTime? GetLastWriteTimeUtc();
        bool DirectoryExists();
    }
}
