/*
 * A batch number entry with a Guid Id and a Code, tied to one supply and one farm group by
 * non-nullable Guids.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SupplyBatchNumber
{
    public class LookupSupplyBatchNumber
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public Guid SupplyId { get; set; }

        public Guid FarmGroupId { get; set; }
    }
}
