namespace Lanlavik.PV.Common
{
    /// <summary>Status of the result of a plot's actions (PV.PlotResult.ActionStatusId).</summary>
    public enum PlotActionStatus
    {
        Undefined = 0,
        Calculated = 1
    }
}
