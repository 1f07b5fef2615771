using System;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    /// <summary>Filter of the effluent stocks; the Source* ids name the stock an effluent stock is carried over from.</summary>
    public class EffluentStockFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public bool WithFertilizerDeliveryNoteData { get; set; }

        public Guid? SourceFarmId { get; set; }

        public Guid? SourceHarvestYearId { get; set; }

        public Guid SourceFertilizerId { get; set; }

        /// <summary>The effluent stocks used by an action are checked.</summary>
        public bool CheckUsedEffluentStocks { get; set; }
    }
}
