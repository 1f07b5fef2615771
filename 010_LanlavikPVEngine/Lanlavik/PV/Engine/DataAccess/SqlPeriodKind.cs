using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Period kinds as the plot/action/supply load compares them with its filter's PeriodKindId: the custom period
    /// (between two dates) is <see cref="PeriodKind.Period"/>.
    /// </summary>
    public static class SqlPeriodKind
    {
        public const int CustomPeriod = (int)PeriodKind.Period;
    }
}
