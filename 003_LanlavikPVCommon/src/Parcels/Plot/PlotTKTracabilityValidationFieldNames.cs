namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Columns of PV.PlotTKTracabilityValidation the plot query names (through nameof).</summary>
    public enum PlotTKTracabilityValidationFieldNames
    {
        PlotId
    }
}
