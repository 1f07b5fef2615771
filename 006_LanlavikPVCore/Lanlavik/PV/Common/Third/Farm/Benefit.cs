using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A benefit (service) provided to a farm: its kind, who started and ended it and when.</summary>
    public class Benefit
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public int BenefitKindId { get; set; }

        public DateTime? StartDate { get; set; }

        public Guid? StartCompanyLaborId { get; set; }

        /// <summary>Name of the company labourer who started the benefit, as the advice list shows it.</summary>
        public string StartCompanyLaborName { get; set; }

        public bool IsFinished { get; set; }

        public DateTime? EndDate { get; set; }

        public Guid? EndCompanyLaborId { get; set; }

        public string EndCompanyLaborName { get; set; }

        public int Duration { get; set; }

        public string Comment { get; set; }
    }
}
