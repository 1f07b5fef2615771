using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Period the gathered data of a print covers, as the filter's PeriodKindId holds it (numbers of
    /// <see cref="PeriodKind"/>): the days between two dates, or the harvest period (the harvest year).
    /// </summary>
    public enum GatherDataPeriod
    {
        HarvestPeriod = PeriodKind.HarvestYear,
        Period = PeriodKind.Period
    }
}
