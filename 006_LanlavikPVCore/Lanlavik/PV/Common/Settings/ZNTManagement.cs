namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Values of the plot settings' ZNT management (<see cref="PlotSettings.IsZNTManaged"/>, a smallint of
    /// PV.PlotSettings): the untreated zones are not managed when it is <see cref="None"/> (the plot rule reads any other
    /// value as managed).
    /// </summary>
    public static class ZNTManagement
    {
        /// <summary>The untreated zones (ZNT) are not managed.</summary>
        public const short None = 0;
    }
}
