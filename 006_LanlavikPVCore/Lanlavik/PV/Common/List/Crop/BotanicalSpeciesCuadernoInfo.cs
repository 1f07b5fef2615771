namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>What the Spanish field notebook (cuaderno) adds to a botanical species: its default vegetal product.</summary>
    public class BotanicalSpeciesCuadernoInfo
    {
        public short? DefaultVegetalProductId { get; set; }
    }
}
