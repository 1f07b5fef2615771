using System;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A supply as the lists show it, with the component set of a fertilizer.</summary>
    public class LookupSupply
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public SupplyCategories SupplyCategory { get; set; }

        public FertilizerComponentDataSet FertilizerComponentDataSet { get; set; }
    }
}
