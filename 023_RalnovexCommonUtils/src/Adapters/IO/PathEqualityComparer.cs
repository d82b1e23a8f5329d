/*
 * Treats file paths as equal when they resolve to the same full path, ignoring case and trailing
 * backslashes. Equals and GetHashCode share NormalizePath, so equal paths hash alike.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public sealed class PathEqualityComparer : IEqualityComparer<string>
    {
        #region IEqualityComparer<string> Members

        public bool Equals(string x, string y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            var pathX = NormalizePath(x);
            var pathY = NormalizePath(y);

            return string.Equals(pathX, pathY, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            if (obj == null)
            {
                // Null hashes to zero, in line with Equals treating two nulls as equal.
                return default(int);
            }

            var normalizedPath = NormalizePath(obj);
            return normalizedPath.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Relative paths resolve against the current directory at call time. For example, C:\Temp\
        /// and c:\temp both become C:\TEMP.
        /// </summary>
        private static string NormalizePath(string path)
        { 
            return Path.GetFullPath(path)
                .Trim()
                .ToUpperInvariant()
                .TrimEnd('\\');
        }
    }
}
