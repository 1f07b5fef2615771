using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>Period kinds as the operation detail print names them: the service period is the dates given.</summary>
    public enum enumPeriodKind
    {
        ServicePeriod = PeriodKind.Period
    }
}
