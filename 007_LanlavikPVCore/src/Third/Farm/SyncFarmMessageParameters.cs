using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Paramètres du message Sync exploitation agricole
    /// </summary>
    public class SyncFarmMessageParameters : SyncMessageParameters
    {
    }
}
