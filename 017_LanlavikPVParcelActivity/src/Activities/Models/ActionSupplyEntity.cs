using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action supply entity
    /// </summary>
    internal class ActionSupplyEntity : IEntity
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
        /// TreatmentKind pk
        /// </summary>
        public Guid? TreatmentKindId { get; set; }

        /// <summary>
        /// Target pk
        /// </summary>
        public Guid? TargetId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// PMG
        /// </summary>
        public decimal? Pmg { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        public string? Comment { get; set; }

        /// <summary>
        /// Fertilizer application
        /// </summary>
        public short? FertilizerApplicationMethodId { get; set; }

        /// <summary>
        /// Composition des déchets récupération déchet
        /// </summary>
        public string? R10Waste { get; set; }

        /// <summary>
        /// Boue avec usage agricole inconnue gestion déchet
        /// </summary>
        public bool? SludgeApplication { get; set; }

        /// <summary>
        /// Date traitement déchet
        /// </summary>
        public DateTime? TreatmentDate { get; set; }

        /// <summary>
        /// Producteur pk
        /// </summary>
        public Guid? ProducerId { get; set; }

        /// <summary>
        /// Treatment origin
        /// </summary>
        public short? TreatmentOriginId { get; set; }

        /// <summary>
        /// Effluent treatment
        /// </summary>
        public short? EffluentTreatmentId { get; set; }

        /// <summary>
        /// Action entity
        /// </summary>
        public virtual ActionEntity? Action { get; set; }

        /// <summary>
        /// List of ActionSupplySupplyBatchNumber
        /// </summary>
        public virtual ICollection<ActionSupplySupplyBatchNumberEntity> ActionSupplySupplyBatchNumbers { get; set; } = [];
    }
}
