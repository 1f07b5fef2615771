namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The concepts (tables) a synchronisation carries.</summary>
    public enum SyncConcept
    {
        Undefined = 0,
        Farm,
        MapObject,
        MapObjectColor,
        MobileFieldLivestockGroup,
        MobileFieldCrop,
        FieldSpreadRecord,
        FieldFarmYear,
        DairyZone,
        DairyHousingSection,
        DairyWorkGroup,
        LivestockBuilding,
        MobileFieldRotationCrop,
        MobileFieldCropInRotation,
        MobileFieldFarm,
        SyncMobileWorker,
        MobileFieldTask,
        FarmingTask,
        FarmingCampaignTask,
        ExecutedFarmingTask,
        WorkOnPlot,
        DairyCow
    }
}
