namespace Lanlavik.PV.Core.Rules
{
    /// <summary>Keys of the common sync messages (their texts are resources the first commit does not hold).</summary>
    public static class CoreMessages
    {
        public const string DeletedHarvestYearSyncMessage = "Core.Message.DeletedHarvestYearSyncMessage";
    }

    /// <summary>Keys of the sync messages of the fertilizer delivery notes' spreadings.</summary>
    public static class FertilizerDeliveryNoteMessages
    {
        public const string DeletedCropFertilizerDeliveryNoteSpreadingSyncMessage = "Core.Fertilizing.FertilizerDelivery.Message.DeletedCropFertilizerDeliveryNoteSpreadingSyncMessage";

        public const string DeletedPlotFertilizerDeliveryNoteSpreadingSyncMessage = "Core.Fertilizing.FertilizerDelivery.Message.DeletedPlotFertilizerDeliveryNoteSpreadingSyncMessage";

        public const string DeletedZNTKindFertilizerDeliveryNoteSpreadingSyncMessage = "Core.Fertilizing.FertilizerDelivery.Message.DeletedZNTKindFertilizerDeliveryNoteSpreadingSyncMessage";
    }
}
