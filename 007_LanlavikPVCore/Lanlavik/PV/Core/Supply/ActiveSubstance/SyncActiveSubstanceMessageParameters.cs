using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
    /// <summary>Sync message parameters specific to active substances.</summary>
    public class SyncActiveSubstanceMessageParameters : SyncMessageParameters
    {
    }
}
