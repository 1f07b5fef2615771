namespace Lanlavik.PV.Common.Third.MergeFarmGroup
{
    /// <summary>
    /// How the data a business filter loads is taken when farm groups are merged: not at all, the source group's data, by
    /// farm, by plot keeping the parcels, or by day; all the farms (a farm labour tied to every selected farm) or a
    /// company's thirds. The first commit names the levels and gives no numbers: they are chosen.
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
        FarmGroup = 8,
        /// <summary>Every selected farm: a farm labour's farmers are tied to all of them.</summary>
        AllFarms = 9,
        /// <summary>The thirds of a company (its units shown as external thirds), which loads no further company.</summary>
        ForCompany = 10
    }
}
