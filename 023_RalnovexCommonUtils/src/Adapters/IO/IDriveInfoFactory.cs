/*
 * Enumerates the available drives as IDriveInfo objects.
 */
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Adapters.IO
{
    public interface IDriveInfoFactory
    {
        IEnumerable<IDriveInfo> GetDrives();
    }
}
