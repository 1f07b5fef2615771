using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    /// <summary>
    /// Paramètres pour les messages de synchronisation sur les règles des ilôts.
    /// </summary>
    public class SyncIsletMessageParameters : SyncMessageParameters
    {
    }
}
