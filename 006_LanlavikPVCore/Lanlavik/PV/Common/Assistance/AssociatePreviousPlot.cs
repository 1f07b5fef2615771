using System;

namespace Lanlavik.PV.Common.Assistance
{
    /// <summary>The assistance action linking the plots of a harvest year to their plots of the year before.</summary>
    public class AssociatePreviousPlot
    {
        public Guid? HarvestYearId { get; set; }
    }
}
