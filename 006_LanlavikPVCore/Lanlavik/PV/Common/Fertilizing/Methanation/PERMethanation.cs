using System;

namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    /// <summary>A methanation input of a farm for a harvest year, with its N and P contents.</summary>
    public class PERMethanation
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public int OFAGMethanationKindId { get; set; }

        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public decimal? Quantity { get; set; }
    }
}
