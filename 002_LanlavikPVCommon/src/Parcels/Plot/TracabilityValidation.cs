namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The traceability validation state of a plot; a new plot starts with an empty one.</summary>
    public class TracabilityValidation
    {
    }
}
