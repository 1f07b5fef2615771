/*
 * A flat record of one supply as lookup lists show it, deriving from LookupEntity. It carries
 * names and codes, the unit and purchase unit with its conversion, stock, descriptions and hazard
 * phrases, plus fields that only some categories fill, such as seed doses and fertilizer data. It
 * holds no logic. The two phrase lists start as empty collections, so they can be appended to
 * without a null check, while every other reference stays null until set.
 */
using System;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>A supply as a lookup list shows it: its description, its category and, for a fertilizer, its component data set.</summary>
    public class LookupSupply : Lanlavik.PV.Common.Lookup.LookupEntity
    {

        public string Name { get; set; }

        public string Code { get; set; }

        public int SupplyKindId { get; set; }

        public SupplyCategories SupplyCategory { get; set; }

        public Guid UnitId { get; set; }

        public Guid? PurchaseUnitId { get; set; }

        public decimal? PurchaseUnitConversion { get; set; }

        public Guid? FarmGroupId { get; set; }

        /// <summary>1 when the supply comes from the referential.</summary>
        public short IsReferential { get; set; }

        /// <summary>
        /// Stored as a short rather than a bool, like IsReferential and IsUsed, so callers compare
        /// it with numbers, not with true or false.
        /// </summary>
        public short IsVisible { get; set; }

        public Guid? NationalSupplyId { get; set; }

        public int? NitrogenFertilizerKindId { get; set; }

        public Guid? FertiFertilizerId { get; set; }

        public int? DoseSeedNumber { get; set; }

        public DateTime? LastDateForUse { get; set; }

        public SupplyDescription SupplyDescription { get; set; }

        public ToxicityDescription ToxicityDescription { get; set; }

        /// <summary>Component data set of a fertilizer; null for other supplies.</summary>
        public FertilizerComponentDataSet FertilizerComponentDataSet { get; set; }

        /// <summary>
        /// Unlike RiskPhrases and SafetyPhrases, this list has no initializer and starts null.
        /// </summary>
        public FertilizerComponentDataSetCollection ComponentDataSets { get; set; }

        /// <summary>
        /// Typed as IList but initialised with a List, so the setter accepts any IList
        /// implementation.
        /// </summary>
        public System.Collections.Generic.IList<RiskPhrase> RiskPhrases { get; set; } = new System.Collections.Generic.List<RiskPhrase>();

        public SafetyPhraseCollection SafetyPhrases { get; set; } = new SafetyPhraseCollection();

        public short IsUsed { get; set; }

        public Guid? SeedNationalVarietyId { get; set; }

        public Guid? SeedVarietyId { get; set; }

        public string UnitSymbol { get; set; }

        public string UnitName { get; set; }

        public string PurchaseUnitSymbol { get; set; }

        public decimal? Stock { get; set; }

        public Guid ImageIconeId { get; set; }

        public int? PurchaseDoseSeedNumber { get; set; }

        public bool IsOpenFromAction { get; set; }

        public short? CuadernoFertilizerMaterialId { get; set; }

        public string FertilizerMaterialSiexCode { get; set; }

        public int? DelayAfterApplication { get; set; }

        public SupplyWithdrawalDateState WithdrawalDateState { get; set; }
    }
}
