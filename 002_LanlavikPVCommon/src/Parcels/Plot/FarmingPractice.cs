namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The tillage practice of a plot (PV.Plot FarmingPracticeId; numbers as the parcel activity service keeps them).</summary>
    public enum FarmingPractice
    {
        None = 0,
        Plowing = 1,
        /// <summary>No-till (TCS).</summary>
        NoTill = 2,
        /// <summary>Mulch-based cropping (MCC).</summary>
        MulchBasedCropping = 3
    }
}
