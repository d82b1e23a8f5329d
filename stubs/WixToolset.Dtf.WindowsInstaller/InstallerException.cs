// Stand-in for WixToolset.Dtf.WindowsInstaller (not served by any registry): the error of an
// installer operation, with Windows Installer's error code and the record that describes it.
using System;

namespace WixToolset.Dtf.WindowsInstaller
{
    [Serializable]
    public class InstallerException : Exception
    {
        private readonly Record errorRecord;

        public InstallerException()
        {
        }

        public InstallerException(string message)
            : base(message)
        {
        }

        public InstallerException(string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = (innerException as InstallerException)?.ErrorCode ?? 0;
        }

        internal InstallerException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
            errorRecord = new Record(errorCode, message);
        }

        public int ErrorCode { get; }

        /// <summary>
        /// The record of the error, or null when there is none.
        /// </summary>
        public Record GetErrorRecord()
        {
            return errorRecord;
        }
    }

    public class Record
    {
        private readonly object[] fields;

        public Record(params object[] fields)
        {
            this.fields = fields;
        }

        public override string ToString()
        {
            return string.Join(" ", fields);
        }
    }

    public enum InstallUIOptions
    {
        NoChange = 0,
        Default = 1,
        Silent = 2,
        Basic = 3,
        Reduced = 4,
        Full = 5,
    }
}
