using System;

namespace Lanlavik.PV.Common.List.SupplyBatchNumber
{
    /// <summary>A row of PV.ItemSupplyEntry_SupplyBatchNumber (a batch number of a supply entry item), whose column names
    /// the batch-number queries take from its members.</summary>
    public class ItemSupplyEntry_SupplyBatchNumber
    {
        public Guid SupplyBatchNumberId { get; set; }
    }
}
