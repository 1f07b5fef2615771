namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Period of the fertilizer delivery note print: the harvest year, or the dates given at printing (the numbers of
    /// PeriodKind's two kinds, as the print compares them with the period kind id of its parameters).
    /// </summary>
    public enum FertilizerDeliveryNotePeriodIndication
    {
        HarvestYear = PeriodKind.Campaign,
        Printing = PeriodKind.Period
    }
}
