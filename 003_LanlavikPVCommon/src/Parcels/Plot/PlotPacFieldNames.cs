/*
 * As with the plot columns, each member's nameof text is a PV.PlotPAC column name, so a rename
 * changes the column queried; the members are kept in alphabetical order.
 */
namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.PlotPAC the plot query names (through nameof).</summary>
    public enum PlotPacFieldNames
    {
        AgroforestryId,
        AssociatedSpecificationPlotPACId,
        HempCultivationDestinationId,
        IAEKindId,
        InterplantingCoverId,
        InterplantingPACCrop1Id,
        InterplantingPACCrop2Id,
        InterplantingPACCrop3Id,
        OrchardPlantingDateId,
        OrganicFarmingInvolveId,
        PACCropId,
        PACSpecificationId,
        PloughingPeriodId,
        SecondaryPACCropId,
        SeedDestinationId
    }
}
