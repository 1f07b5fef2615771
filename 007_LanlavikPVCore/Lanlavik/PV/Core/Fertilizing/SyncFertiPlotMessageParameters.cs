using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Sync message parameters specific to ferti plots.</summary>
    public class SyncFertiPlotMessageParameters : SyncMessageParameters
    {
    }
}
