namespace Lanlavik.PV.Common.Third.MergeFarmGroup
{
    /// <summary>
    /// How the data a filter loads is taken when farm groups are merged: not at all, the source group's data, by farm
    /// (one farm, all farms, the company's), by plot keeping the parcels, or by day. The first commit names the levels and
    /// gives no numbers: they are chosen.
    /// </summary>
    public enum MergeLevel
    {
        None = 0,
        NO_MERGE = None,
        MergeSource = 1,
        IndividualFarm = 2,
        AllFarms = 3,
        ForCompany = 4,
        Plot = 5,
        PreservingParcel = 6,
        Day = 7,
        /// <summary>The supplies' processing farm by farm (seed thousand-grain weights are kept).</summary>
        Farm = IndividualFarm,
        /// <summary>The supplies merged at the level of the farm group (their descriptions are not rewritten).</summary>
        FarmGroup = 8
    }
}
