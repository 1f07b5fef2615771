namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>Period the other credits and costs are filtered on: between dates, for a number of days back, or the last ones entered.</summary>
    public enum OtherCreditCostPeriodKind
    {
        None = 0,
        Date = 1,
        ForNumberDays = 2,
        LastOtherCreditCost = 3,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        BetweenTwoDates = 4,
        DateIntervalPeriod = 5,
        LastDays = 6,
        LastOtherCreaditCost = 7,
        Month = 8,
        OtherDates = 9
    }
}
