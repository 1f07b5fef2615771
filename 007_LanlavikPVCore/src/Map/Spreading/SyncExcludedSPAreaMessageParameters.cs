using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Paramètre des messages de synchroinisation des zones d'épandage exclues
    /// </summary>
    public class SyncExcludedSPAreaMessageParameters : SyncMessageParameters
    {
    }
}
