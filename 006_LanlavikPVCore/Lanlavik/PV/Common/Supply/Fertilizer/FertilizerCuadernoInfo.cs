namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Spanish field-notebook (cuaderno) data of a fertilizer.</summary>
    public class FertilizerCuadernoInfo
    {
        public short? FertilizerMaterialId { get; set; }

        /// <summary>The fertilizer's code in the SIEX (the Spanish farm register).</summary>
        public string SiexCode { get; set; }

        /// <summary>The SIEX code of its fertilizing material.</summary>
        public string FertilizerMaterialSiexCode { get; set; }
    }
}
