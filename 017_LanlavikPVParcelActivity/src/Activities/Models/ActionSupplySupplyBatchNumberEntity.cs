using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action supply supply batch number entity
    /// </summary>
    internal class ActionSupplySupplyBatchNumberEntity : IEntity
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
        /// SupplyBatchNumber pk
        /// </summary>
        public Guid SupplyBatchNumberId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// ActionSupply entity
        /// </summary>
        public virtual ActionSupplyEntity? ActionSupply { get; set; }
    }
}
