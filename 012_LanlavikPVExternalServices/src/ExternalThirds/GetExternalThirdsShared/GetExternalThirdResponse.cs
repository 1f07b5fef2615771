/*
 * Defines the immutable record describing one external third; object initializers must set Id,
 * Name and ContactDetails, while the remaining properties may be omitted and stay null or false.
 */
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;

/// <summary>
///     Response model for an external third.
/// </summary>
public sealed record GetExternalThirdResponse
{
    public required Guid Id { get; init; }

    public required string Name { get; init; }

    public string? FirstName { get; init; }
    
    public Guid? CompanyId { get; init; }

    public Guid? FarmGroupId { get; init; }
    
    /// <summary>
    /// Not required, so it is false unless an initializer sets it.
    /// </summary>
    public bool IsVisible { get; init; }
    
    public string? NationalCode { get; init; }

    public int? JuridicalStatusId { get; init; }

    public string? Comment { get; init; }

    public required ContactDetails ContactDetails { get; init; }
}
