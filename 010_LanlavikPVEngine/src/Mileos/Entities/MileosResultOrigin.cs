namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>
    /// Where a stored Mileos result comes from (PV.PlotMileosResult.MileosResultOriginId): measured,
    /// or estimated from forecasts (estimated results of past days are deleted).
    /// </summary>
    public enum MileosResultOrigin
    {
        Measured = 1,
        Estimated = 2
    }
}
