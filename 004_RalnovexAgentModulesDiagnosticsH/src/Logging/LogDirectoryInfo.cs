/*
 * Lists, reads and prunes files across a set of log directories, working through injected
 * factories for directory, file, stream and reader objects. GetFiles merges the top-level file
 * names of every existing directory into one sorted list with no duplicate names. GetFile finds
 * the most recently written file of a given name among the directories, limited to paths that stay
 * inside each directory, checks its size against a configured maximum and returns its whole text.
 * DeleteFiles removes top-level files older than a given age, logging failures per file and per
 * directory and continuing past them.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Logging
{
    using System.IO;

    using Ralnovex.Common.Utils.Adapters.IO;

    using log4net;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    internal sealed class LogDirectoryInfo : ILogDirectoryInfo
    {
        /// <summary>
        /// Matches every file; used when no pattern is given and when listing files to delete.
        /// </summary>
        private const string DefaultSearchPattern = "*";

        private readonly IDirectoryInfoFactory directoryInfoFactory;
        private readonly FileInfoFactory fileInfoFactory;
        private readonly IFileStreamFactory fileStreamFactory;
        private readonly StreamReaderFactory streamReaderFactory;

        /// <summary>
        /// Shared fallback logger named after this class, used when the constructor gets no logger.
        /// </summary>
        private static readonly ILog DefaultLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ILog log;

        /// <summary>
        /// All four factories are required, and a null one throws ArgumentNullException naming it;
        /// the logger is optional.
        /// </summary>
        public LogDirectoryInfo(IDirectoryInfoFactory directoryInfoFactory,
                                FileInfoFactory fileInfoFactory,
                                IFileStreamFactory fileStreamFactory,
                                StreamReaderFactory streamReaderFactory,
                                ILog log = null)
        {
            if (directoryInfoFactory == null)
            {
                throw new ArgumentNullException("directoryInfoFactory");
            }
            if (fileInfoFactory == null)
            {
                throw new ArgumentNullException("fileInfoFactory");
            }
            if (fileStreamFactory == null)
            {
                throw new ArgumentNullException("fileStreamFactory");
            }
            if (streamReaderFactory == null)
            {
                throw new ArgumentNullException("streamReaderFactory");
            }

            this.log = log ?? DefaultLog;
            this.directoryInfoFactory = directoryInfoFactory;
            this.fileInfoFactory = fileInfoFactory;
            this.fileStreamFactory = fileStreamFactory;
            this.streamReaderFactory = streamReaderFactory;
        }

        /// <summary>
        /// Checks log directories for files matching the
        /// wildchar name, use the * for all matches.
        /// </summary>
        /// <param name="directoriesToCheck">Path to directories to check for log files.</param>
        /// <param name="searchPattern">The keyword to use to filter log files.</param>
        /// <returns>list of log file names</returns>
        public IEnumerable<string> GetFiles(List<string> directoriesToCheck, string searchPattern)
        {
            if ((directoriesToCheck == null))
            {
                throw new ArgumentNullException("directoriesToCheck");
            }
            // A null or empty pattern falls back to matching every file.
            if ((String.IsNullOrEmpty(searchPattern)))
            {
                searchPattern = DefaultSearchPattern;
            }
          
            var filteredFileInfo = new List<IFileInfo>();

            directoriesToCheck.ForEach(directoryToCheck =>
                {
                    IDirectoryInfo rootDirectory = directoryInfoFactory.Create(directoryToCheck);
                    // Directories that don't exist are skipped without logging.
                    if (rootDirectory.Exists)
                    {
                        try
                        {
                            // Only SecurityException and DirectoryNotFoundException are logged and
                            // skipped here; any other exception from listing a directory
                            // propagates out of GetFiles.
                            filteredFileInfo.AddRange(rootDirectory.GetFiles(searchPattern, SearchOption.TopDirectoryOnly));
                        }
                        catch (System.Security.SecurityException exception)
                        {
                            log.Error($"Security Exception {directoryToCheck}.", exception);
                        }
                        catch (DirectoryNotFoundException exception)
                        {
                            log.Error($"Directory does not exist {directoryToCheck}.", exception);
                        }
                    }
                });

            // Only names are returned, so the date ordering only decides which entry per name is
            // kept, and the result is the distinct names in ascending order. Example: app.log in
            // both the agent directory and its archive appears once. Grouping compares names with
            // case, so App.log and app.log stay separate. The query runs when the caller
            // enumerates it.
            IEnumerable<string> listOfFiles = filteredFileInfo.OrderBy(fItem => fItem.Name)
                                                              .ThenByDescending(fItem => fItem.LastModifiedWriteTimeUtc)
                                                              .GroupBy(fInfo => fInfo.Name).Select(grp => grp.First())
                                                              .Select(fInfo => fInfo.Name);
            return listOfFiles;
        }

        /// <summary>
        /// Searches the directories provided for the provided file name.
        /// The most recently updated file will be returned.
        /// </summary>
        /// <param name="directoriesToCheck">Path to directories to check for file.</param>
        /// <param name="filename">Name of the file.</param>
        /// <returns>The file content.</returns>
        /// <exception cref="FileNotFoundException">If the filename cannot be found in any of the provided directories
        /// or the application does not have permission to read the file.</exception>
        /// <exception cref="FileLoadException">If the filename contents exceed maximum allowed length. <see cref="DiagnosticsAppSettings.LogFileMaxContentLength" />
        /// </exception>
        public string GetFile(List<string> directoriesToCheck, string filename)
        {
            if ((directoriesToCheck == null))
            {
                throw new ArgumentNullException("directoriesToCheck");
            }
            if ((String.IsNullOrEmpty(filename)))
            {
                throw new ArgumentException("filename");
            }

            // The newest copy across all directories wins; null means the name was not found in
            // any directory or resolved outside each of them.
            IFileInfo logFile = GetLatestModifiedLogFile(directoriesToCheck, filename);

            if ((logFile == null))
            {
                throw new FileNotFoundException("Cannot find " + filename);
            }

            // When the chosen file does not report existing, control falls through to the
            // FileNotFoundException at the end.
            if (logFile.Exists)
            {
                // The size is checked before the file is opened, so an oversized file is never
                // read.
                if (logFile.Length > DiagnosticsAppSettings.LogFileMaxContentLength)
                {
                    throw new FileLoadException(
                        $"{filename} ({logFile.Length} bytes) content length is too large. Maximum allowed file length is {DiagnosticsAppSettings.LogFileMaxContentLength} bytes.");
                }

                var fileContent = string.Empty;

                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing, as a logger writing its current file would.
                using (var fileStream = fileStreamFactory.Create(logFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = streamReaderFactory.Create(fileStream))
                    {
                        // ReadToEnd consumes the whole stream on the first pass, so the loop body
                        // runs once for non-empty content; an empty file skips it and returns an
                        // empty string.
                        while (!reader.EndOfStream)
                        {
                            fileContent = reader.ReadToEnd();
                        }
                    }
                }

                return fileContent;
            }

            throw new FileNotFoundException("Cannot find " + filename);
        }
        
        /// <summary>
        /// Collects the existing files named filename in each directory and returns the one with
        /// the latest UTC write time, or null when none exist. OrderByDescending is stable, so on
        /// equal times the earlier directory in the list wins.
        /// </summary>
        private IFileInfo GetLatestModifiedLogFile(List<string> directoriesToCheck, string filename)
        {
            IList<IFileInfo> allLogFilesInAllDirectories = new List<IFileInfo>();
            foreach (var logDirectory in directoriesToCheck)
            {
                // GetFullPath resolves any . or .. segments in filename, so the containment check
                // sees the real target.
                var filenameFullPath = Path.GetFullPath(Path.Combine(logDirectory, filename));
                if (!IsInsideDirectory(logDirectory, filenameFullPath))
                {
                    continue;
                }

                IFileInfo fileInfo = fileInfoFactory.Create(filenameFullPath);
                if (fileInfo.Exists)
                {
                    allLogFilesInAllDirectories.Add(fileInfo);
                }
            }

            IFileInfo result = allLogFilesInAllDirectories.OrderByDescending(fi => fi.LastModifiedWriteTimeUtc).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// True only when fullPath lies under directory. The added trailing separator stops sibling
        /// prefixes from matching: with directory C:\Logs, C:\Logs2\a.log fails against C:\Logs\,
        /// and a filename of ..\a.txt resolves to C:\a.txt and fails too. An empty directory means
        /// the current directory, matching how a bare filename is resolved by GetFullPath. The
        /// comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string fullPath)
        {
            var baseDirectory = string.IsNullOrEmpty(directory) ? Directory.GetCurrentDirectory() : Path.GetFullPath(directory);
            baseDirectory = baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase);
        }
        
        /// <summary>
        /// Deletes Old Files
        /// </summary>
        public void DeleteFiles(List<string> directoryPaths, TimeSpan maxFileInterval)
        {
            if (directoryPaths == null)
            {
                throw new ArgumentNullException("directoryPaths");
            }

            foreach (var directorypath in directoryPaths)
            {
                try
                {
                    if (log.IsDebugEnabled) log.Debug($"Check directory \"{directorypath}\" for old log files.");

                    // A directory that fails to list, such as one that does not exist, lands in
                    // the outer catch, and the loop moves on to the next directory.
                    var dInfo = directoryInfoFactory.Create(directorypath);

                    IFileInfo[] fileInfoList = dInfo.GetFiles(DefaultSearchPattern, SearchOption.TopDirectoryOnly);

                    foreach (IFileInfo fI in fileInfoList)
                    {
                        // Each file has its own try block, so one failed delete does not stop the
                        // rest of the directory.
                        try
                        {
                            if (log.IsDebugEnabled) log.Debug($"Test if file \"{fI.FullName}\" should be deleted.");
                            // Age is measured from the UTC last write time. Example: with
                            // maxFileInterval of seven days, a file last written eight days ago is
                            // deleted and one written six days ago is kept.
                            if ((DateTime.UtcNow - fI.LastModifiedWriteTimeUtc) > maxFileInterval)
                            {
                                log.Info($"Deleted log file \"{fI.FullName}\".");
                                fI.Delete();
                            }
                        }
                        catch (Exception ex)
                        {
                            //ignore files that are in use by another process
                            if (!ex.Message.Contains("The process cannot access the file"))
                                log.Error($"Exception thrown trying to delete the file \"{fI.FullName}\".", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    //ignore files that are in use by another process
                    if (!ex.Message.Contains("The process cannot access the file"))
                        log.Error($"Exception thrown trying to delete files in directory \"{directorypath}\".", ex);
                }
            }
        }
    }
}
