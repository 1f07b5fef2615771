namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>Threshold values with a meaning of their own: no limit (a threshold of 0 or less adds no TOP to a query, see SqlQueryService.ManageThreshold).</summary>
    public enum ThresholdValues
    {
        NoLimit = 0
    }
}
