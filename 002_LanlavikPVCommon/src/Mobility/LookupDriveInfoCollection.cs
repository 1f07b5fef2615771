/*
 * A named List of LookupDriveInfo; the second constructor copies the given drives in order and
 * throws on a null sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility
{
    public class LookupDriveInfoCollection : List<LookupDriveInfo>
    {
        public LookupDriveInfoCollection()
        {
        }

        public LookupDriveInfoCollection(IEnumerable<LookupDriveInfo> drives)
            : base(drives)
        {
        }
    }
}
