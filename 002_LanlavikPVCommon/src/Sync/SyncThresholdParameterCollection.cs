using System.Collections.Generic;

namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The threshold parameters of the synchronisation: per concept, the count of unsynchronised rows allowed.</summary>
    public class SyncThresholdParameterCollection : List<SyncThresholdParameter>
    {
    }
}
