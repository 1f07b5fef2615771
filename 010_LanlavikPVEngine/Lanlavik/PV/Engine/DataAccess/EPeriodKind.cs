using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Period kinds as the harvest and operation-detail loads name them, compared with their filters' PeriodKindId
    /// (an int): the custom period, chosen freely between two dates, is <see cref="PeriodKind.Period"/>.
    /// </summary>
    public static class EPeriodKind
    {
        public const int Custom = (int)PeriodKind.Period;

        public const int FreeSelection = (int)PeriodKind.Period;
    }
}
