/*
 * Exposes a System.IO.DriveInfo through IDriveInfo. Each property reads the wrapped drive on every
 * access. The root directory is handed back as an IDirectoryInfo adapter.
 */
using System;
using System.IO;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public sealed class DriveInfoAdapter : IDriveInfo
    {
        private readonly DriveInfo driveInfo;

        /// <summary>
        /// Internal, so only code inside this assembly can wrap a drive.
        /// </summary>
        internal DriveInfoAdapter(DriveInfo driveInfo)
        {
            if (driveInfo == null)
            {
                throw new ArgumentNullException(nameof(driveInfo));
            }

            this.driveInfo = driveInfo;
        }

        public long AvailableFreeSpace => driveInfo.AvailableFreeSpace;

        public string DriveFormat => driveInfo.DriveFormat;

        public DriveType DriveType => driveInfo.DriveType;

        public bool IsReady => driveInfo.IsReady;

        public string Name => driveInfo.Name;

        /// <summary>
        /// A new DirectoryInfoAdapter is created on each access, so two reads give two distinct
        /// objects.
        /// </summary>
        public IDirectoryInfo RootDirectory => new DirectoryInfoAdapter(driveInfo.RootDirectory);

        public long TotalFreeSpace => driveInfo.TotalFreeSpace;

        public long TotalSize => driveInfo.TotalSize;

        /// <summary>
        /// The setter writes straight through to the drive, so assigning this renames the real
        /// volume.
        /// </summary>
        public string VolumeLabel { get => driveInfo.VolumeLabel; set => driveInfo.VolumeLabel = value; }

        public override string ToString()
        {
            return driveInfo.ToString();
        }
    }
}
