namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Powers of two let categories combine; Undefined is zero, the empty set.
/// </summary>
[Flags]
public enum SupplyCategories
{
    Undefined = 0,

    Phyto = 1,

    Seed = 2,

    Fertilizer = 4,

    Other = 8
}
