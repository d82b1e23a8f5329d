// Stand-in for WixToolset.Dtf.WindowsInstaller (not served by any registry): reads the tables of a
// Windows Installer package (.msi) through Debian's msitools (msiinfo), and extracts its files
// (msiextract).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace WixToolset.Dtf.WindowsInstaller
{
    internal static class Package
    {
        /// <summary>
        /// The rows of a table by column name; a table the package does not hold has none.
        /// </summary>
        internal static List<Dictionary<string, string>> Table(string path, string table)
        {
            var rows = new List<Dictionary<string, string>>();
            if (!Run("msiinfo", out var output, "export", Native(path), table))
            {
                return rows;
            }

            var lines = output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.TrimEnd('\r')).ToList();
            var columns = lines.Count > 0 ? lines[0].Split('\t') : new string[0];
            // The first three lines are the column names, their types and the table's keys.
            foreach (var line in lines.Skip(3))
            {
                var cells = line.Split('\t');
                rows.Add(columns.Select((column, index) => (column, index)).ToDictionary(c => c.column, c => c.index < cells.Length ? cells[c.index] : string.Empty));
            }

            return rows;
        }

        internal static bool IsPackage(string path)
        {
            return System.IO.File.Exists(path) && Run("msiinfo", out _, "export", Native(path), "Property");
        }

        internal static void Extract(string path, string folder)
        {
            if (!Run("msiextract", out var output, "-C", Native(folder), Native(path)))
            {
                throw new InstallerException(1603, "Could not extract the files of " + path + ": " + output);
            }
        }

        /// <summary>
        /// The path as the tools take it: a Windows path's backslashes are this system's separators,
        /// as Mono's MONO_IOMAP takes them for the program's own file access.
        /// </summary>
        private static string Native(string path)
        {
            return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        private static bool Run(string program, out string output, params string[] arguments)
        {
            var start = new ProcessStartInfo(program, string.Join(" ", arguments.Select(argument => "\"" + argument.Replace("\"", "\\\"") + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    output += error.Result;
                }

                return process.ExitCode == 0;
            }
        }
    }
}
