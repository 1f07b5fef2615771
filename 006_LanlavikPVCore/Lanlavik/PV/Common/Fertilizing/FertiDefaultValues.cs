using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Default values of the fertilizing calculation for a harvest year, country and department.</summary>
    public class FertiDefaultValues
    {
        public Guid Id { get; set; }

        public Guid HarvestYearId { get; set; }

        public string CountryCode { get; set; }

        /// <summary>Department (second-level region) code.</summary>
        public string RegionLevel2Code { get; set; }

        public FertiPlotPluvio Pluvio { get; set; }

        public Guid? SoilKindId { get; set; }

        public Guid? NumberOfTillersId { get; set; }

        public decimal? PreviousMineralizedNitrogen { get; set; }
    }
}
