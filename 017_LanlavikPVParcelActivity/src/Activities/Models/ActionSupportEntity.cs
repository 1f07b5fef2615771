using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action support entity
    /// </summary>
    internal class ActionSupportEntity : IEntity
    {
        /// <summary>
        /// Action pk
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Support pk
        /// </summary>
        public Guid SupportId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// SPE kind pk
        /// </summary>
        public Guid? SPEKindId { get; set; }

        /// <summary>
        /// ZNT kind pk
        /// </summary>
        public Guid? ZNTKindId { get; set; }

        /// <summary>
        /// Growth stage pk
        /// </summary>
        public Guid? GrowthStageId { get; set; }

        /// <summary>
        /// Worked surface
        /// </summary>
        public decimal? WorkedSurface { get; set; }

        /// <summary>
        /// Support order
        /// </summary>
        public int? SupportOrder { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        public string? Comment { get; set; }

        /// <summary>
        /// Recognition pk
        /// </summary>
        public Guid RecognitionId { get; set; }

        /// <summary>
        /// Guidance pk
        /// </summary>
        public Guid? GuidanceId { get; set; }

        /// <summary>
        /// Phenological stage pk
        /// </summary>
        public short? PhenologicalStageId { get; set; }

        /// <summary>
        /// List of ActionSupportEquipment
        /// </summary>
        public virtual ICollection<ActionSupportEquipmentEntity> ActionSupportEquipments { get; set; } = [];

        /// <summary>
        /// List of ActionSupportHarvest
        /// </summary>
        public virtual ICollection<ActionSupportHarvestEntity> ActionSupportHarvests { get; set; } = [];

        /// <summary>
        /// List of ActionSupportSupply
        /// </summary>
        public virtual ICollection<ActionSupportSupplyEntity> ActionSupportSupplies { get; set; } = [];

        /// <summary>
        /// List of ActionSupportThird
        /// </summary>
        public virtual ICollection<ActionSupportThirdEntity> ActionSupportThirds { get; set; } = [];

        /// <summary>
        /// Action entity
        /// </summary>
        public virtual ActionEntity? Action { get; set; }

        /// <summary>
        /// Growth stage entity
        /// </summary>
        public virtual GrowthStageEntity? GrowthStage { get; set; }

        /// <summary>
        /// Support entity
        /// </summary>
        public virtual SupportEntity? Support { get; set; }
    }
}
