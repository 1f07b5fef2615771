namespace Lanlavik.PV.ExternalServices;

/// <summary>
/// The business concepts used to filter data.
/// </summary>
public enum FilteringConcept
{
    /// <summary>
    /// A parcel.
    /// </summary>
    Parcel = 6,

    /// <summary>
    /// A company.
    /// </summary>
    Company = 10,

    /// <summary>
    /// A domain.
    /// </summary>
    Domain = 262,

    /// <summary>
    /// A farm.
    /// </summary>
    Farm = 12,

    /// <summary>
    /// A farm group.
    /// </summary>
    FarmGroup = 33,
}
