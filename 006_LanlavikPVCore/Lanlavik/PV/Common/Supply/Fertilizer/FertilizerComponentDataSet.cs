using System;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>A set of component contents of a fertilizer, valid from a harvest year (none for all years).</summary>
    public class FertilizerComponentDataSet
    {
        public Guid Id { get; set; }

        public Guid? HarvestYearId { get; set; }

        /// <summary>The contents of the set.</summary>
        public FertilizerComponentDataSetDescription Description { get; set; } = new FertilizerComponentDataSetDescription();

        /// <summary>The contents the Spanish field notebook asks for.</summary>
        public CuadernoContentSetDescription CuadernoDescription { get; set; } = new CuadernoContentSetDescription();
    }
}
