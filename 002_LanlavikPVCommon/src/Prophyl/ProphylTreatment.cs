/*
 * A plain record of one treatment with no logic. Dose and RatioSurface are non-nullable decimals
 * that read 0 when never set, whereas ActionDate, TargetCode and DrenchVolume can be null.
 */
using System;

namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>One phytosanitary treatment of a plot, as sent to Prophyl.</summary>
    public class ProphylTreatment
    {
        public Guid TreatmentId { get; set; }

        public Guid ActionId { get; set; }

        public DateTime? ActionDate { get; set; }

        public string TreatmentKindCode { get; set; }

        public int? TargetCode { get; set; }

        public string SupplyCode { get; set; }

        public string SupplyName { get; set; }

        public decimal Dose { get; set; }

        public string DoseUnitSymbol { get; set; }

        public decimal? DrenchVolume { get; set; }

        public decimal RatioSurface { get; set; }

        public string IntermediaryCropName { get; set; }
    }
}
