namespace Lanlavik.PV.Common.List.City
{
    /// <summary>The values of a city's smallint yes/no columns (IsReferential, IsVisible), cast to the column's type.</summary>
    public enum CityBooleanKind : short
    {
        False = 0,
        True = 1
    }
}
