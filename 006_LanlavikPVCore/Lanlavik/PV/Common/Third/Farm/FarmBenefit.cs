using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>The benefits (services) provided to a farm in a harvest year.</summary>
    public class FarmBenefit
    {
        public Guid Id { get; set; }

        public Guid HarvestYearId { get; set; }

        public BenefitCollection Benefits { get; set; }
    }
}
