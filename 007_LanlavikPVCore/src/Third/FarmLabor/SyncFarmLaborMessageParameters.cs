using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Paramètres pour la création du message des synchronisations des main d'oeuvres.
    /// </summary>
    public class SyncFarmLaborMessageParameters : SyncMessageParameters
    {
    }
}
