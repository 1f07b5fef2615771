using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>PER (effluent and fodder balance) data of a farm for a harvest year.</summary>
    public class FarmPER
    {
        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public decimal? DryMatterBalanceMarginError { get; set; }

        public decimal? ConservationLoss { get; set; }
    }
}
