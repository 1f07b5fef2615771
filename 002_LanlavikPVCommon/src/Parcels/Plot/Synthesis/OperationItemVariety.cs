using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Synthesis
{
    /// <summary>A variety of a crop of the operation synthesis, with its surface and harvested quantity.</summary>
    public class OperationItemVariety
    {
        public Guid VarietyId { get; set; }

        public string VarietyName { get; set; }

        public int Color { get; set; }

        public decimal Surface { get; set; }

        public decimal Quantity { get; set; }

        public List<OperationItemKind> OperationItemKinds { get; set; }
    }
}
