/*
 * Narrows PER methanation data to an optional farm and an optional harvest year.
 */
using System;

namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    public class PERMethanationFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }
    }
}
