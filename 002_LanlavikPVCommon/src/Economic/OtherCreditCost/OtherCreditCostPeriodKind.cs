namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>Period the other credits and costs are filtered on: between dates, for a number of days back, or the last ones entered.</summary>
    public enum OtherCreditCostPeriodKind
    {
        None = 0,
        Date = 1,
        ForNumberDays = 2,
        LastOtherCreditCost = 3
    }
}
