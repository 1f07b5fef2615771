namespace Lanlavik.PV.Common
{
    /// <summary>
    /// State of a treatment frequency index row (PV.ActionSupportSupplyTfi.TfiComputedStateId). The invalidations
    /// write 0 where the TFI invalidater names NotComputed, the rows to compute again are read as "IN (0, 2)" where
    /// the DAL names Invalid and NotComputed, and a result signed by the ministry service is stored as 3; the other
    /// numbers are chosen here.
    /// </summary>
    public enum TfiComputedState
    {
        NotComputed = 0,
        Computed = 1,
        Invalid = 2,
        /// <summary>Signed by the ministry service (the back-office result).</summary>
        Complete = 3,
        Impossible = 4,
        NotApplicable = 5
    }
}
