using System.Collections.Generic;

namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>A list of device synchronisations.</summary>
    public class SyncDeviceHistoryCollection : List<SyncDeviceHistory>
    {
    }
}
