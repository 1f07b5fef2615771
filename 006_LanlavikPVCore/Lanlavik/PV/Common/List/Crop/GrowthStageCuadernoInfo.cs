namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>What the Spanish field notebook (cuaderno) adds to a growth stage: its SIEX code.</summary>
    public class GrowthStageCuadernoInfo
    {
        public string SiexCode { get; set; }
    }
}
