using System;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>PER (effluent and fodder balance) data of a farm for a harvest year (a PV.FarmPER row).</summary>
    public class FarmPER
    {
        public Guid Id { get; set; }

        public int DomainId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        /// <summary>The third advising the farm that year, if any.</summary>
        public Guid? AdvisorId { get; set; }

        /// <summary>Elevation of the farm (m).</summary>
        public int? Elevation { get; set; }

        // 1 when the farm has special crops, corrects linearly, keeps an import/export balance, uses the fertilising
        // plan, receives digestate (smallint columns).
        public short HasSpecialCrop { get; set; }

        public short HasLinearCorrection { get; set; }

        public short HasIEBalance { get; set; }

        public short HasFertiplot { get; set; }

        public short HasDigestate { get; set; }

        // Nitrogen and phosphorus of the solid and liquid products sent to methanisation.
        public decimal? SolidProductNMethanisation { get; set; }

        public decimal? SolidProductPMethanisation { get; set; }

        public decimal? LiquidProductNMethanisation { get; set; }

        public decimal? LiquidProductPMethanisation { get; set; }

        public decimal? DryMatterBalanceMarginError { get; set; }

        public decimal? ConservationLoss { get; set; }

        /// <summary>How many vegetable families the farm grows.</summary>
        public int? VegetablesFamilyNumber { get; set; }

        public decimal? VegetablesWasteMethanisation { get; set; }
    }
}
