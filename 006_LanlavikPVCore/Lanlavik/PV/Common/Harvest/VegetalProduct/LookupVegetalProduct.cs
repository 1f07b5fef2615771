using System;

namespace Lanlavik.PV.Common.Harvest.VegetalProduct
{
    /// <summary>Lookup of a vegetal product: its identifier and name.</summary>
    public class LookupVegetalProduct
    {
        public short Id { get; set; }

        public string Name { get; set; }
    }
}
