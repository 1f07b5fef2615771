namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Spanish field-notebook (cuaderno) data of a fertilizer.</summary>
    public class FertilizerCuadernoInfo
    {
        public int? FertilizerMaterialId { get; set; }
    }
}
