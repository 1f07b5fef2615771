using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Quantity of a supply applied on one plot of an action, with its fertilizing coefficients.</summary>
    public class ActionSupportSupply : ActionSupportProdFact
    {
        /// <summary>A deep copy (as the action's own), for a generated or split action.</summary>
        public ActionSupportSupply Clone()
        {
            return Lanlavik.Data.CloneableManager.DeepCopy(this);
        }

        public Guid UnitId { get; set; }

        public decimal? UseApparentCoeffN { get; set; }

        public decimal? RemainsAfterWinterCoef { get; set; }

        public decimal? AutumnAppCoeffUse { get; set; }

        public decimal? NeutralizingContentCa { get; set; }

        public decimal? IntakeDoseBeforeWinterN { get; set; }

        /// <summary>Persistence (days) of the treatment; cleared on a split copy of the action.</summary>
        public int? Persistence { get; set; }

        public decimal PostTreatmentQuantity { get; set; }

        // Per fertilizing element (N, P, K, Ca, Mg, S): the element content of the supply, the fertilizer equivalence
        // coefficient and the intake doses (the mineral ones for a mineral supply, the organic ones otherwise).
        public decimal? FertilizerNContent { get; set; }

        public decimal? FertilizerPContent { get; set; }

        public decimal? FertilizerKContent { get; set; }

        public decimal? FertilizerCaContent { get; set; }

        public decimal? FertilizerMGContent { get; set; }

        public decimal? FertilizerSContent { get; set; }

        public decimal? FertilizerEquivalenceCoeffN { get; set; }

        public decimal? FertilizerEquivalenceCoeffP { get; set; }

        public decimal? FertilizerEquivalenceCoeffK { get; set; }

        public decimal? FertilizerEquivalenceCoeffCa { get; set; }

        public decimal? FertilizerEquivalenceCoeffMG { get; set; }

        public decimal? FertilizerEquivalenceCoeffS { get; set; }

        public decimal? ActionMineralIntakeDoseN { get; set; }

        public decimal? ActionMineralIntakeDoseP { get; set; }

        public decimal? ActionMineralIntakeDoseK { get; set; }

        public decimal? ActionMineralIntakeDoseCa { get; set; }

        public decimal? ActionMineralIntakeDoseMG { get; set; }

        public decimal? ActionMineralIntakeDoseS { get; set; }

        public decimal? ActionOrganicIntakeDoseN { get; set; }

        public decimal? ActionOrganicIntakeDoseP { get; set; }

        public decimal? ActionOrganicIntakeDoseK { get; set; }

        public decimal? ActionOrganicIntakeDoseCa { get; set; }

        public decimal? ActionOrganicIntakeDoseMG { get; set; }

        public decimal? ActionOrganicIntakeDoseS { get; set; }
    }
}
