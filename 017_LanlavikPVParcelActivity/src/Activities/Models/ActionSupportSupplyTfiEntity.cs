using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action support supply tfi entity
    /// </summary>
    internal class ActionSupportSupplyTfiEntity : IEntity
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
        /// Supply pk
        /// </summary>
        public Guid SupplyId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// TfiComputedState pk
        /// </summary>
        public int TfiComputedStateId { get; set; }

        /// <summary>
        /// Tfi id
        /// </summary>
        public string? TfiId { get; set; }

        /// <summary>
        /// Computed value
        /// </summary>
        public decimal? ComputedValue { get; set; }

        /// <summary>
        /// Display segment code
        /// </summary>
        public string? SegmentCode { get; set; }

        /// <summary>
        /// Referential dose
        /// </summary>
        public decimal? ReferentialDose { get; set; }

        /// <summary>
        /// Ungroupable reason (warning code)
        /// </summary>
        public string? WarningCode { get; set; }

        /// <summary>
        /// Unit code
        /// </summary>
        public string? UnitCode { get; set; }

        /// <summary>
        /// Digital signature issued by the TF server to be reused on next count requests
        /// </summary>
        public string? DigitalSignature { get; set; }

        /// <summary>
        /// ActionSupportSupply entity
        /// </summary>
        public virtual ActionSupportSupplyEntity? ActionSupportSupply { get; set; }
    }
}
