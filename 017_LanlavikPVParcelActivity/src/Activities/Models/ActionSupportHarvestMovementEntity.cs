using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action support harvest movement entity
    /// </summary>
    internal class ActionSupportHarvestMovementEntity : IEntity
    {
        /// <summary>
        /// Primary key
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Action pk
        /// </summary>
        public Guid ActionId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Support pk
        /// </summary>
        public Guid SupportId { get; set; }

        /// <summary>
        /// Harvest pk
        /// </summary>
        public Guid HarvestId { get; set; }

        /// <summary>
        /// Third pk
        /// </summary>
        public Guid? ThirdId { get; set; }

        /// <summary>
        /// Code
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Action support harvest entity
        /// </summary>
        public virtual ActionSupportHarvestEntity? ActionSupportHarvest { get; set; }
    }
}
