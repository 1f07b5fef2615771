namespace Lanlavik.PV.Common.BusinessFilter
{
    /// <summary>
    /// What a load through a filter returns.
    /// </summary>
    public enum FilterInfoLevels
    {
        FullLoading,
        Ids,
        IdsAndPKValues,
        FilterInfoIds,
        WithLastEntityId,
        AtCreationForView,
        LoadForSync
    }
}
