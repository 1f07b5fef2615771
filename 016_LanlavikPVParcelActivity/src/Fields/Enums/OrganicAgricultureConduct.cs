namespace Lanlavik.PV.ParcelActivity.Fields.Enums;

/// <summary>
/// Conduite d'agriculture biologique d'une parcelle
/// </summary>
public enum OrganicAgricultureConduct
{
    /// <summary>
    /// The numbering starts at 1, so a default value of 0 matches no named conduct.
    /// </summary>
    C1 = 1,

    C2 = 2,

    C3 = 3,

    AB = 4
}
