namespace Lanlavik.PV.Common.Third.MergeFarmGroup
{
    /// <summary>
    /// How the data a business filter loads is taken when farm groups are merged: not at all, the source group's data, by
    /// farm, by plot keeping the parcels, or by day (the merge's own levels, all farms or a company's thirds, are
    /// Lanlavik.PV.Core.Third.MergeFarmGroup.MergeLevel). The first commit names the levels and gives no numbers: they are
    /// chosen.
    /// </summary>
    public enum MergeLevel
    {
        None = 0,
        NO_MERGE = None,
        MergeSource = 1,
        IndividualFarm = 2,
        Plot = 5,
        PreservingParcel = 6,
        Day = 7,
        /// <summary>The supplies' processing farm by farm (seed thousand-grain weights are kept).</summary>
        Farm = IndividualFarm,
        /// <summary>The supplies merged at the level of the farm group (their descriptions are not rewritten).</summary>
        FarmGroup = 8
    }
}
