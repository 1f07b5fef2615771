/*
 * Because nameof turns each member into column text, renaming a member changes the column the
 * query asks for. The members are sorted ordinally, which puts PVPlotKindId before
 * ProductionKindId, and their integer values follow that declaration order.
 */
namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.Plot the plot query names (through nameof).</summary>
    public enum PlotFieldNames
    {
        AdviceModeId,
        BlockNumber,
        CityId,
        CropDestinationId,
        CropId,
        DestructionModeId,
        FarmId,
        HarvestYearId,
        Id,
        IrrigationKindId,
        IsletId,
        MainPlotId,
        MapObjectId,
        NextCropId,
        OADFertilizingId,
        PVPlotKindId,
        ProductionKindId,
        ProtectionKindId,
        RegrowthId,
        ResiduesId,
        SensitiveAreaId,
        SoilAnalysisId,
        SoilKindId,
        SpecificAreaKindId,
        SupportId,
        VarietyId,
        ZNTReductionAqua,
        ZNTReductionResident
    }
}
