namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Whether a plot crop's harvesting date is locked (PlotCrop.IsHarvestingDateLocked, 0 or 1 as the plot rules set
    /// it): a locked date is one the user entered, which the default date calculation leaves as it stands.
    /// </summary>
    public enum HarvestingDateLockedKind : short
    {
        /// <summary>The date is not locked: the date calculation may set it.</summary>
        None = 0,
        /// <summary>The date is locked.</summary>
        HarvestingDateLocked = 1
    }
}
