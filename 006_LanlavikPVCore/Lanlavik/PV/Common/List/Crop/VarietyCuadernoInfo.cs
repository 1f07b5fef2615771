namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Spanish field-notebook (cuaderno) data of a variety.</summary>
    public class VarietyCuadernoInfo
    {
    }
}
