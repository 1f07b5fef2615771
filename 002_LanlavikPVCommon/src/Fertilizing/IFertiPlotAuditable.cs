using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A change of a ferti plot that the ferti plot log records (PV.FertiPlotLog): which ferti plot, of which
    /// domain, farm and harvest year, and the user who made it.</summary>
    public interface IFertiPlotAuditable
    {
        Guid FertiPlotId { get; }

        int DomainId { get; }

        Guid FarmId { get; }

        Guid HarvestYearId { get; }

        Guid UserId { get; }

        string UserLogin { get; }
    }
}
