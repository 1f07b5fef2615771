namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// Whether a plot crop's sowing date is locked (PlotCrop.IsSowingDateLocked, 0 or 1 as the plot rules set it):
    /// a locked date is one the user entered, which the default date calculation leaves as it stands.
    /// </summary>
    public enum SowingDateLockedKind : short
    {
        /// <summary>The date is not locked: the date calculation may set it.</summary>
        None = 0,
        /// <summary>The date is locked.</summary>
        SowingDateLocked = 1
    }
}
