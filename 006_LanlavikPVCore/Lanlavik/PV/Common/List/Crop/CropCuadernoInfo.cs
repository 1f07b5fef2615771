namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Spanish field-notebook (cuaderno) data of a crop.</summary>
    public class CropCuadernoInfo
    {
        /// <summary>Code of the crop in the SIEX declarations.</summary>
        public string SiexCode { get; set; }
    }
}
