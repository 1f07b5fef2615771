using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action support third entity
    /// </summary>
    internal class ActionSupportThirdEntity : IEntity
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
        /// Third pk
        /// </summary>
        public Guid ThirdId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Duration 
        /// </summary>
        public decimal? Duration { get; set; }

        /// <summary>
        /// Support order
        /// </summary>
        public int? SupportOrder { get; set; }

        /// <summary>
        /// Quantity
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Action support entity
        /// </summary>
        public virtual ActionSupportEntity? ActionSupport { get; set; }
    }
}
