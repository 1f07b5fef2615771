using System;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    /// <summary>A harvest year of the domain (PV.HarvestYear): its id and its year.</summary>
    public class HarvestYear
    {
        public Guid Id { get; set; }

        /// <summary>The year, e.g. 2025.</summary>
        public int YearId { get; set; }

        /// <summary>1 when the year is offered in the lists, 0 when hidden.</summary>
        public short IsVisible { get; set; }
    }
}
