using System;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock
{
    /// <summary>The stock of an effluent (fertilizer) of a farm for a harvest year: production, imports, treatment and ending stock.</summary>
    public class EffluentStock
    {
        public Guid Id { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public Guid FertilizerId { get; set; }

        public decimal Surface { get; set; }

        /// <summary>Share of the effluent treated, in percent (0 to 100).</summary>
        public decimal Treatment { get; set; }

        public short IsPreviousHarvestYearStockModified { get; set; }

        public decimal EndingStock { get; set; }

        /// <summary>1 when the effluent is produced on the farm.</summary>
        public short IsProducedInFarm { get; set; }

        public decimal EstimatedProduction { get; set; }

        public decimal ImportedQuantity { get; set; }

        /// <summary>The ending stock of the previous harvest year.</summary>
        public decimal PreviousHarvestYearStock { get; set; }

        /// <summary>The production computed from the average livestock.</summary>
        public decimal CalculatedProduction { get; set; }

        public decimal ExportedQuantity { get; set; }

        /// <summary>The quantities the fertilizer delivery notes take out and bring in (null when none).</summary>
        public decimal? FertilizerDeliveryNoteExportQuantity { get; set; }

        public decimal? FertilizerDeliveryNoteImportQuantity { get; set; }

        /// <summary>Nitrogen content of the effluent, per unit.</summary>
        public decimal? N { get; set; }

        public FertilizerProductionKind FertilizerProduction { get; set; }

        /// <summary>The names of the members (the views' DependOn name them).</summary>
        public static class MemberNames
        {
            public const string FarmId = nameof(EffluentStock.FarmId);

            public const string EstimatedProduction = nameof(EffluentStock.EstimatedProduction);

            public const string ImportedQuantity = nameof(EffluentStock.ImportedQuantity);

            public const string PreviousHarvestYearStock = nameof(EffluentStock.PreviousHarvestYearStock);

            public const string ExportedQuantity = nameof(EffluentStock.ExportedQuantity);
        }
    }
}
