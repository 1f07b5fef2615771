namespace Lanlavik.PV.ParcelActivity.Fields.Enums;

/// <summary>
/// Type de ZNT
/// </summary>
public enum ZntKindKind
{
    /// <summary>
    /// Non défini
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// Eau
    /// </summary>
    Aqua = 1,

    /// <summary>
    /// Résident
    /// </summary>
    Resident = 2
}
