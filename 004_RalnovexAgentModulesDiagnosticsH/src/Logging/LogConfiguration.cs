/*
 * Reads and changes the logging level in a log4net XML configuration file on disk. A file counts
 * as valid only when it has a root level value attribute and a threshold value attribute on an
 * appender named MainLog or, failing that, InfoLog. IsValidConfig tests this without keeping the
 * document, while Load parses the document and keeps it. Load must run before Level or Save, which
 * otherwise throw InvalidOperationException. Setting Level edits both attributes in memory and
 * marks the object dirty, and Save writes the document back to Path only when it is dirty, then
 * clears the flag.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    using Ralnovex.Agent.Modules.Diagnostics.Contracts;

    internal sealed class LogConfiguration : ILogConfiguration
    {
        /// <summary>
        /// Maps each level to the uppercase text written into the file; ToString throws for any
        /// LogLevel value not listed here.
        /// </summary>
        static readonly Dictionary<LogLevel, string> levelToString = new Dictionary<LogLevel, string>
                                                                         {
                                                                             { LogLevel.Debug, "DEBUG" },
                                                                             { LogLevel.Info, "INFO" },
                                                                             { LogLevel.Warn, "WARN" },
                                                                             { LogLevel.Error, "ERROR" },
                                                                             { LogLevel.Fatal, "FATAL" }
                                                                         };

        /// <summary>
        /// Parses level text ignoring case, so a file holding "info" or "Info" reads as
        /// LogLevel.Info; any other text makes ToLogLevel throw.
        /// </summary>
        static readonly Dictionary<string, LogLevel> stringToLevel = new Dictionary<string, LogLevel>(StringComparer.OrdinalIgnoreCase)
                                                                         {
                                                                             { "DEBUG", LogLevel.Debug },
                                                                             { "INFO", LogLevel.Info },
                                                                             { "WARN", LogLevel.Warn },
                                                                             { "ERROR", LogLevel.Error },
                                                                             { "FATAL", LogLevel.Fatal }
                                                                         };

        /// <summary>
        /// Set when Level changes the document and cleared by Save, so Save skips the write when
        /// nothing changed.
        /// </summary>
        bool dirty;
        /// <summary>
        /// Null until Load runs; Level and Save check it before doing anything.
        /// </summary>
        XmlDocument document;

        /// <summary>
        /// Only stores the path; the file is not read until Load.
        /// </summary>
        public LogConfiguration(string path)
        {
            Path = path;
            dirty = false;
        }

        /// <summary>
        /// Any failure, such as a missing file, malformed XML or missing level attributes, yields
        /// false instead of an exception, so this can serve as a filter over many candidate files.
        /// </summary>
        public static bool IsValidConfig(string path)
        {
            try
            {
                var document = new XmlDocument();
                document.Load(path);

                XmlNode rootLevel;
                XmlNode appenderLevel;
                if (!TryGetLevels(document, out rootLevel, out appenderLevel))
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region ILogConfiguration Members

        /// <summary>
        /// The getter reports only the root level. The appender threshold is located to validate
        /// the file, but its value is not read, so a file whose threshold differs from the root
        /// still reads as the root level.
        /// </summary>
        public LogLevel Level
        {
            get
            {
                if (document == null)
                {
                    throw new InvalidOperationException("Configuration not loaded");
                }

                XmlNode rootLevel;
                XmlNode appenderLevel;

                if (!TryGetLevels(document, out rootLevel, out appenderLevel))
                {
                    throw new XmlException("Invalid log4net configuration");
                }

                return ToLogLevel(rootLevel.Value);
            }
            set
            {
                if (document == null)
                {
                    throw new InvalidOperationException("Configuration not loaded");
                }

                XmlNode rootLevel;
                XmlNode appenderLevel;

                if (!TryGetLevels(document, out rootLevel, out appenderLevel))
                {
                    throw new XmlException("Invalid log4net configuration");
                }

                // Throws InvalidOperationException before anything is changed if value has no text
                // mapping.
                var level = ToString(value);

                // The file is only written if the level has changed.
                // We sometimes get frequent log change messages from
                // the gui poller and we don't want to be constantly
                // writing to the file system.
                if (!(rootLevel.Value.Equals(level, StringComparison.OrdinalIgnoreCase) &&
                    appenderLevel.Value.Equals(level, StringComparison.OrdinalIgnoreCase)))
                {
                    // Both attributes always get the same text. Example: root "info" and threshold
                    // "WARN" with value Info differ on the threshold, so both become "INFO" and
                    // the flag is set.
                    rootLevel.Value = level;
                    appenderLevel.Value = level;
                    dirty = true;
                }
            }
        }

        public string Path
        {
            get;
        }

        /// <summary>
        /// Replaces any earlier document with a fresh parse of Path, discarding unsaved edits; a
        /// file missing either level attribute throws XmlException.
        /// </summary>
        public void Load()
        {
            document = new XmlDocument();
            document.Load(Path);

            XmlNode rootLevel;
            XmlNode appenderLevel;

            if (!TryGetLevels(document, out rootLevel, out appenderLevel))
            {
                throw new XmlException("Invalid log4net configuration");
            }
        }

        public void Save()
        {
            if (document == null)
            {
                throw new InvalidOperationException("Configuration has not been loaded.");
            }

            if (dirty)
            {
                document.Save(Path);
                dirty = false;
            }
        }

        #endregion
        /// <summary>
        /// Returns the attribute nodes themselves rather than their text, so callers can both read
        /// and assign Value on them. The MainLog appender's threshold takes precedence, and InfoLog
        /// is tried only when MainLog has none.
        /// </summary>
        private static bool TryGetLevels(XmlNode xml, out XmlNode rootLevel, out XmlNode appenderLevel)
        {
            rootLevel = null;
            appenderLevel = null;

            var rootLevelNode = xml.SelectSingleNode(@"/log4net/root/level/@value");
            if (rootLevelNode == null)
            {
                return false;
            }

            var appenderLevelNode = xml.SelectSingleNode(@"/log4net/appender[@name='MainLog']/threshold/@value");
            if (appenderLevelNode == null)
            {
                appenderLevelNode = xml.SelectSingleNode(@"/log4net/appender[@name='InfoLog']/threshold/@value");
                if (appenderLevelNode == null)
                {
                    return false;
                }
            }
         
            rootLevel = rootLevelNode;
            appenderLevel = appenderLevelNode;

            return true;
        }

        private static LogLevel ToLogLevel(string level)
        {
            LogLevel result;
            if (!stringToLevel.TryGetValue(level, out result))
            {
                throw new InvalidOperationException("Unknown log level: " + level);
            }

            return result;
        }

        private static string ToString(LogLevel level)
        {
            string result;
            if (!levelToString.TryGetValue(level, out result))
            {
                throw new InvalidOperationException("Unknown log level: " + level.ToString());
            }

            return result;
        }
    }
}
