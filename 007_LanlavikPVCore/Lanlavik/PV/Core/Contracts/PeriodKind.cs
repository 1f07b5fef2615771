namespace Lanlavik.PV.Core.Contracts
{
    /// <summary>
    /// The period an equipment print covers, stored by number (PeriodKindId) in its printing settings: the harvest year
    /// (1) or the days between two dates (2), the numbers the equipment loaders compare as the harvest-year and range
    /// periods.
    /// </summary>
    public enum PeriodKind
    {
        Harvest = 1,
        DateToDate = 2
    }
}
