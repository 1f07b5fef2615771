namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>
    /// The category a ferti crop counts in for the feed balance (PV.FertiCrop_FeedBalanceCategory; none when the crop has
    /// no row). The first commit names the members and gives no numbers: they are chosen, None = 0 as the DAL reads a
    /// missing row as 0.
    /// </summary>
    public enum FeedBalanceCategory
    {
        None = 0,
        Meadow = 1,
        FeedCorn = 2,
        Other = 3
    }
}
