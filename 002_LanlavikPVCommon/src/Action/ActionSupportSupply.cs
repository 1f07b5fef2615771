using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Quantity of a supply applied on one plot of an action, with its fertilizing coefficients.</summary>
    public class ActionSupportSupply : ActionSupportProdFact
    {
        public Guid UnitId { get; set; }

        public decimal? UseApparentCoeffN { get; set; }

        public decimal? RemainsAfterWinterCoef { get; set; }

        public decimal? AutumnAppCoeffUse { get; set; }

        public decimal? NeutralizingContentCa { get; set; }

        public decimal? IntakeDoseBeforeWinterN { get; set; }

        /// <summary>Persistence (days) of the treatment; cleared on a split copy of the action.</summary>
        public int? Persistence { get; set; }

        public decimal PostTreatmentQuantity { get; set; }

        /// <summary>The plot (support) this share of the supply is on, as the diagnoses name it.</summary>
        public Guid ActionSupportProdFactId { get; set; }
    }
}
