/*
 * A plain row of PV.ActionSupportSupplyTfi. Three Guid keys tie it to an action, a support and a
 * supply, and the other properties carry the computed TFI with its state, codes and signature.
 * Both decimals are nullable, so a row can hold neither a computed value nor a referential dose.
 */
using System;

namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>The TFI of a supply of an action on a support (table PV.ActionSupportSupplyTfi).</summary>
    public class ActionSupportSupplyTfi
    {
        public Guid Id { get; set; }

        public Guid ActionId { get; set; }

        public Guid SupportId { get; set; }

        public Guid SupplyId { get; set; }

        public string TfiId { get; set; }

        public int TfiComputedStateId { get; set; }

        public decimal? ComputedValue { get; set; }

        public decimal? ReferentialDose { get; set; }

        public string SegmentCode { get; set; }

        public string UnitCode { get; set; }

        public string WarningCode { get; set; }

        public string DigitalSignature { get; set; }
    }
}
