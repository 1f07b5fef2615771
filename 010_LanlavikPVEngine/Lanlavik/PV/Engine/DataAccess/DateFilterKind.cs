using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// How a print filters by date, as the filter's PeriodKindId holds it (numbers of <see cref="PeriodKind"/>): the
    /// harvest year, or the days between a starting and an ending date.
    /// </summary>
    public enum DateFilterKind
    {
        HarvestYear = PeriodKind.HarvestYear,
        Period = PeriodKind.Period
    }
}
