/*
 * Wraps each drive from DriveInfo.GetDrives in a DriveInfoAdapter, materialised into a list so the
 * drives are read once per call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public sealed class DriveInfoFactory : IDriveInfoFactory
    {
        #region IDriveInfoFactory Members

        public IEnumerable<IDriveInfo> GetDrives()
        {
            var drives = DriveInfo.GetDrives();

            return drives
                .Select(drive => new DriveInfoAdapter(drive))
                .ToList();
        }

        #endregion
    }
}
