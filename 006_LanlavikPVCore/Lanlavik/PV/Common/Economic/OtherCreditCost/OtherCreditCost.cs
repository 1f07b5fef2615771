using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.OtherCreditCost
{
    /// <summary>An other credit or cost of a farm for a harvest year, on an economic item and spread on supports.</summary>
    public class OtherCreditCost
    {
        public Guid Id { get; set; }

        public DateTime InputDate { get; set; }

        public DateTime OrderDate { get; set; }

        public Guid EconomicItemId { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public decimal? TotalAmount { get; set; }

        public List<OtherCreditCostSupport> OtherCreditCostSupports { get; set; }

        public Guid? ThirdId { get; set; }

        public string Description { get; set; }

        public decimal TotalSurface { get; set; }
    }
}
