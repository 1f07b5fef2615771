using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SyncExclusionZoneMessageParameters.
    /// </summary>
    public class SyncExclusionZoneMessageParameters : SyncMessageParameters
    {
    }
}
