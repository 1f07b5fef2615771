using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A Farmstar code of a company labor for a harvest year.</summary>
    public class FarmstarCode
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid? CompanyLaborId { get; set; }

        public bool IsUsed { get; set; }
    }
}
