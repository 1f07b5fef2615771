using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SyncExclusionCauseMessageParameters.
    /// </summary>
    public class SyncExclusionCauseMessageParameters : SyncMessageParameters
    {
    }
}
