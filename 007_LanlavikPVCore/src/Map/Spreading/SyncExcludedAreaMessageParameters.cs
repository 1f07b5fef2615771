using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Classe SyncExcludedAreaMessageParameters.
    /// </summary>
    public class SyncExcludedAreaMessageParameters : SyncMessageParameters
    {
    }
}
