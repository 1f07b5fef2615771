using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote
{
    /// <summary>Sync message parameters specific to fertilizer delivery notes.</summary>
    public class SyncFertilizerDeliveryNoteMessageParameters : SyncMessageParameters
    {
    }
}
