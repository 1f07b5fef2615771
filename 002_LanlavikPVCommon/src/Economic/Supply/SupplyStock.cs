using System;

namespace Lanlavik.PV.Common.Economic.Supply
{
    /// <summary>The ending stock of a supply on a farm for a harvest year.</summary>
    public class SupplyStock
    {
        public Guid Id { get; set; }

        public Guid SupplyId { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public decimal Stock { get; set; }
    }
}
