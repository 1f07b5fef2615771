using System;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>
    /// Values of a row of DataTable SupplyBatchNumberTable
    /// </summary>
    public class SupplyBatchNumberTableData
    {
        /// <summary>
        /// Gets or sets the domain id
        /// </summary>
        public Int32 DomainId { get; set; }

        /// <summary>
        /// Gets or sets the supply id
        /// </summary>
        public Guid SupplyId { get; set; }

        /// <summary>
        /// Gets or sets the id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the farm group id
        /// </summary>
        public Guid FarmGroupId { get; set; }

        /// <summary>
        /// Gets or sets the code
        /// </summary>
        public String Code { get; set; }
    }
}
