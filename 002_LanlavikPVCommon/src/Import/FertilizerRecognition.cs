using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Fertilizer label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class FertilizerRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public decimal? B { get; set; }

        public decimal? CaO { get; set; }

        public decimal? Co { get; set; }

        public string Code { get; set; }

        public decimal? Cu { get; set; }

        /// <summary>The farm group whose fertilizers are searched first.</summary>
        public Guid FarmGroupId { get; set; }

        public decimal? Fe { get; set; }

        /// <summary>The fertilizer recognised (Guid.Empty: none).</summary>
        public Guid FertilizerId { get; set; }

        public Guid? FertilizerRecognitionId { get; set; }

        public Guid? HarvestYearId { get; set; }

        public bool IsReferential { get; set; }

        public decimal? K2O { get; set; }

        public decimal? MgO { get; set; }

        public decimal? Mn { get; set; }

        public decimal? Mo { get; set; }

        public decimal? N { get; set; }

        public decimal? Na2O { get; set; }

        public string Name { get; set; }

        public decimal? P2O5 { get; set; }

        public string RNName { get; set; }

        public decimal? SO3 { get; set; }

        /// <summary>The supply kind the recognition searches the fertilizers of (its data value is the kind's id).</summary>
        public Lanlavik.PV.Common.SupplyKinds SupplyKindId { get; set; }

        public int UnitKindId { get; set; }

        public decimal? Zn { get; set; }
    }
}
