using System;

namespace Lanlavik.PV.Common.Harvest.VegetalProduct
{
    /// <summary>A vegetal product harvested.</summary>
    public class VegetalProduct
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
