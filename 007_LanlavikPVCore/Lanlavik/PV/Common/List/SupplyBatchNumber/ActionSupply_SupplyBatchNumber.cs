using System;

namespace Lanlavik.PV.Common.List.SupplyBatchNumber
{
    /// <summary>A row of PV.ActionSupply_SupplyBatchNumber (a batch number used by an action's supply), whose column names
    /// the batch-number queries take from its members.</summary>
    public class ActionSupply_SupplyBatchNumber
    {
        public Guid SupplyBatchNumberId { get; set; }

        public Guid SupplyId { get; set; }
    }
}
