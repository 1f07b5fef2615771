using System;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    /// <summary>The synthesis of the effluent stocks of a farm for a harvest year: its comments and how it is computed.</summary>
    public class EffluentStockSynthesis
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public string PlannedComment { get; set; }

        public string RealizedComment { get; set; }

        /// <summary>The synthesis takes the change of inventory into account.</summary>
        public bool IsCalculatedWithInventoryChange { get; set; }
    }
}
