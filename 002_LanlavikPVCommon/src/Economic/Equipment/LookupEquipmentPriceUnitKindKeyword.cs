namespace Lanlavik.PV.Common.Economic.Equipment
{
    /// <summary>The units an equipment price is given per: the hour of use or the surface worked; numbers chosen.</summary>
    public enum LookupEquipmentPriceUnitKindKeyword : short
    {
        Hour = 1,
        Area = 2
    }
}
