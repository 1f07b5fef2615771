using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Guidance
{
    /// <summary>
    /// Paramètres du message de synchronisation pour les lignes de référence
    ///</summary>
    public class SyncReferenceLineMessageParameters : SyncMessageParameters
    {
    }
}
