namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Period a print or a list covers, stored by number (PeriodKindId) in the printing settings: the whole harvest
    /// year (1) or the days between a starting and an ending date (2). The other names are those the code gives the
    /// same two kinds.
    /// </summary>
    public enum PeriodKind
    {
        /// <summary>No period chosen.</summary>
        None = 0,
        Campaign = 1,
        HarvestYear = Campaign,
        Year = Campaign,
        Manual = Campaign,
        CropYear = Campaign,

        Period = 2,
        ByDate = Period,
        Daily = Period,
        Dates = Period,
        DateInterval = Period,
        Interval = Period,
        ServicePeriod = Period,
        Range = Period,
        UserDefined = Period,
        Date = Period,
        DateToDate = 3,
        Harvest = 4
    }
}
