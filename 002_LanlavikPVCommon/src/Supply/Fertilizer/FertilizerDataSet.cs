using System;

namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>The contents of a fertilizer for a harvest year (PV.FertilizerDataSet): its elements as given by the user.</summary>
    public class FertilizerDataSet
    {
        public Guid Id { get; set; }

        public Guid FertilizerId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public FertilizerComponentDataSetDescription Description { get; set; } = new FertilizerComponentDataSetDescription();
    }
}
