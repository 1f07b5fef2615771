namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Spanish field-notebook (cuaderno) data of a crop.</summary>
    public class CropCuadernoInfo
    {
    }
}
