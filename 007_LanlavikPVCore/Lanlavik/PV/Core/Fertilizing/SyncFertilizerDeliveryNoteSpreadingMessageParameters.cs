using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Sync message parameters specific to the spreadings of fertilizer delivery notes.</summary>
    public class SyncFertilizerDeliveryNoteSpreadingMessageParameters : SyncMessageParameters
    {
    }
}
