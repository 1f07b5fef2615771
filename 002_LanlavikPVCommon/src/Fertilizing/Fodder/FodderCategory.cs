namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    /// <summary>The category of a fodder kind (its fodder category id): bought or sold on the soil, or in the fertilizer book.</summary>
    public enum FodderCategory
    {
        Soil = 1,
        FertilizerBook = 2
    }
}
