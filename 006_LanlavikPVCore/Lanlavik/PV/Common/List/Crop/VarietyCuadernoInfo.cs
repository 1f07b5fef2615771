namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Spanish field-notebook (cuaderno) data of a variety.</summary>
    public class VarietyCuadernoInfo
    {
        /// <summary>Code of the variety in the SIEX declarations.</summary>
        public string SiexCode { get; set; }
    }
}
