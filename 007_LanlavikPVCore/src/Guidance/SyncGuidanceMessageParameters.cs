using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Classe utilisée pour passer les éléments pour construire un message de synchro sur les consignes
    /// </summary>
    public class SyncGuidanceMessageParameters : SyncMessageParameters
    {
    }
}
