namespace Lanlavik.PV.ParcelActivity.Activities.Enums;

/// <summary>
/// Not marked as flags, so one value stands for exactly one kind.
/// </summary>
public enum FertilizerKinds
{
    /// <summary>
    /// Indéfini
    /// </summary>
    Undefined = 0,

    /// <summary>
    /// Minéral
    /// </summary>
    Mineral = 1,

    /// <summary>
    /// Organique
    /// </summary>
    Organic = 2
}
