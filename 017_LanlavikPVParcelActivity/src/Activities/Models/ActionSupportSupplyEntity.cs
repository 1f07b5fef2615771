using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action support supply entity
    /// </summary>
    internal class ActionSupportSupplyEntity : IEntity
    {
        /// <summary>
        /// Action pk
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Supply pk
        /// </summary>
        public Guid SupplyId { get; set; }

        /// <summary>
        /// Support
        /// </summary>
        public Guid SupportId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Support order
        /// </summary>
        public int? SupportOrder { get; set; }

        /// <summary>
        /// Azote organique
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffN { get; set; }

        /// <summary>
        /// Phosphore organique
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffP { get; set; }

        /// <summary>
        /// Potasse organique
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffK { get; set; }

        /// <summary>
        /// Chaux organique
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffCa { get; set; }

        /// <summary>
        /// Taux d'utilisation apparente de l'azote
        /// </summary>
        public decimal? UseApparentCoeffN { get; set; }

        /// <summary>
        /// Dose apportée d'azote organique
        /// </summary>
        public decimal? ActionOrganicIntakeDoseN { get; set; }

        /// <summary>
        /// Dose apportée de phosphore organique
        /// </summary>
        public decimal? ActionOrganicIntakeDoseP { get; set; }

        /// <summary>
        /// Dose apportée de potasse organique
        /// </summary>
        public decimal? ActionOrganicIntakeDoseK { get; set; }

        /// <summary>
        /// Dose apportée de chaux organique
        /// </summary>
        public decimal? ActionOrganicIntakeDoseCa { get; set; }

        /// <summary>
        /// Dose apportée d'azote minéral
        /// </summary>
        public decimal? ActionMineralIntakeDoseN { get; set; }

        /// <summary>
        /// Dose apportée de phosphore minéral 
        /// </summary>
        public decimal? ActionMineralIntakeDoseP { get; set; }

        /// <summary>
        /// Dose apportée de potasse minéral
        /// </summary>
        public decimal? ActionMineralIntakeDoseK { get; set; }

        /// <summary>
        /// Dose apportée de chaux minéral
        /// </summary>
        public decimal? ActionMineralIntakeDoseCa { get; set; }

        /// <summary>
        /// Taux de reliquats d'azote sortie d'hiver
        /// </summary>
        public decimal? RemainsAfterWinterCoef { get; set; }

        /// <summary>
        /// Taux d'utilisation apparente de l'azote à l'automne
        /// </summary>
        public decimal? AutumnAppCoeffUse { get; set; }

        /// <summary>
        /// Dose apportée de magnésie organique
        /// </summary>
        public decimal? ActionOrganicIntakeDoseMG { get; set; }

        /// <summary>
        /// Dose apportée de magnésie minérale
        /// </summary>
        public decimal? ActionMineralIntakeDoseMG { get; set; }

        /// <summary>
        /// Magnésie organique
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffMG { get; set; }

        /// <summary>
        /// Dose apportée de soufre organique
        /// </summary>
        public decimal? ActionOrganicIntakeDoseS { get; set; }

        /// <summary>
        /// Dose apportée de soufre minérale
        /// </summary>
        public decimal? ActionMineralIntakeDoseS { get; set; }

        /// <summary>
        /// Soufre organique
        /// </summary>
        public decimal? FertilizerEquivalenceCoeffS { get; set; }

        /// <summary>
        /// Pouvoir Neutralisant du chaux organique
        /// </summary>
        public decimal? NeutralizingContentCa { get; set; }

        /// <summary>
        /// Dose appliquée avant hivernage d'azote
        /// </summary>
        public decimal? IntakeDoseBeforeWinterN { get; set; }

        /// <summary>
        /// Teneur en azote (N) de l’engrais
        /// </summary>
        public decimal? FertilizerNContent { get; set; }

        /// <summary>
        /// Teneur en phosphore (P2O5) de l’engrais
        /// </summary>
        public decimal? FertilizerPContent { get; set; }

        /// <summary>
        /// Teneur en potasse (K2O) de l’engrais
        /// </summary>
        public decimal? FertilizerKContent { get; set; }

        /// <summary>
        /// Teneur en magnésie (MgO) de l’engrais
        /// </summary>
        public decimal? FertilizerMGContent { get; set; }

        /// <summary>
        /// Teneur en soufre (SO3) de l’engrais
        /// </summary>
        public decimal? FertilizerSContent { get; set; }

        /// <summary>
        /// Teneur en chaux (CaO) de l’engrais
        /// </summary>
        public decimal? FertilizerCaContent { get; set; }

        /// <summary>
        /// Persistence (HCE)
        /// </summary>
        public int? Persistence { get; set; }

        /// <summary>
        /// Action support entity
        /// </summary>
        public virtual ActionSupportEntity? ActionSupport { get; set; }

        /// <summary>
        /// ActionSupportSupplyTfi entity
        /// </summary>
        public virtual ActionSupportSupplyTfiEntity? ActionSupportSupplyTfi { get; set; }
    }
}
