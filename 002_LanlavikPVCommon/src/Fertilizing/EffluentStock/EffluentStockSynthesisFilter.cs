/*
 * Narrows effluent stock syntheses to an optional farm and an optional harvest year.
 */
using System;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    public class EffluentStockSynthesisFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public Guid? FarmId { get; set; }

        public Guid? HarvestYearId { get; set; }
    }
}
