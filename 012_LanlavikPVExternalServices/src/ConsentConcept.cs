namespace Lanlavik.PV.ExternalServices;

/// <summary>
/// The business concepts a consent can be given on.
/// </summary>
public enum ConsentConcept
{
    /// <summary>
    /// A domain.
    /// </summary>
    Domain = 262,

    /// <summary>
    /// A farm.
    /// </summary>
    Farm = 12,

    /// <summary>
    /// A field.
    /// </summary>
    Field = 6,
}
