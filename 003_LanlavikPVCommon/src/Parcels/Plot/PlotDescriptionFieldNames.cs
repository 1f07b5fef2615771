namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.PlotDescription the plot query names (through nameof).</summary>
    public enum PlotDescriptionFieldNames
    {
        FarmingPracticeId,
        OrganicAgricultureConductId
    }
}
