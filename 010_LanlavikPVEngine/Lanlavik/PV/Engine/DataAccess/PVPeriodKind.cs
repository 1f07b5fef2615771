using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Period kinds as the stock prints name them, stored by number in the filter's PeriodKindId (numbers of
    /// <see cref="PeriodKind"/>).
    /// </summary>
    public enum PVPeriodKind
    {
        HarvestYear = PeriodKind.HarvestYear,
        Period = PeriodKind.Period
    }
}
