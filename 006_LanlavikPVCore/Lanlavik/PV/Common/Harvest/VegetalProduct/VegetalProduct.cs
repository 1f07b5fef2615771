using System;

namespace Lanlavik.PV.Common.Harvest.VegetalProduct
{
    /// <summary>A vegetal product harvested.</summary>
    public class VegetalProduct
    {
        public short Id { get; set; }

        public string Name { get; set; }

        /// <summary>Code of the product in the SIEX declarations.</summary>
        public string SiexCode { get; set; }
    }
}
