using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action support harvest entity
    /// </summary>
    internal class ActionSupportHarvestEntity : IEntity
    {
        /// <summary>
        /// Support pk
        /// </summary>
        public Guid SupportId { get; set; }

        /// <summary>
        /// Action pk
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Harvest pk
        /// </summary>
        public Guid HarvestId { get; set; }

        /// <summary>
        /// Unit pk
        /// </summary>
        public Guid UnitId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Support order
        /// </summary>
        public int? SupportOrder { get; set; }

        /// <summary>
        /// Action support entity
        /// </summary>
        public virtual ActionSupportEntity? ActionSupport { get; set; }

        /// <summary>
        /// List of ActionSupportHarvestMovement
        /// </summary>
        public virtual ICollection<ActionSupportHarvestMovementEntity> ActionSupportHarvestMovements { get; set; } = [];
    }
}
