using System;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities
{

    /// <summary>
    /// DTO for entity ActionSupportHarvestMovement
    /// </summary>
    public sealed record ActionSupportHarvestMovementDTO
    {
        /// <summary>
        /// Identifier
        /// </summary>
        public Guid Id { get; init; }

        /// <summary>
        /// Action identifier
        /// </summary>
        public Guid ActionId { get; init; }

        /// <summary>
        /// Domain identifier
        /// </summary>
        public int DomainId { get; init; }

        /// <summary>
        /// Support identifier
        /// </summary>
        public Guid SupportId { get; init; }

        /// <summary>
        /// Harvest identifier
        /// </summary>
        public Guid HarvestId { get; init; }

        /// <summary>
        /// Third identifier
        /// </summary>
        public Guid? ThirdId { get; init; }

        /// <summary>
        /// Code
        /// </summary>
        public string Code { get; init; }

        /// <summary>
        /// Quantity
        /// </summary>
        public decimal? Quantity { get; init; }
        
        /// <summary>
        /// Navigation property for ActionSupportHarvest
        /// </summary>
        public ActionSupportHarvestDTO ActionSupportHarvest { get; init; }
    }
}
