using FluentValidation;

using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent;

/// <summary>
/// Describes the data transfer object (DTO) for partner contract consent.
/// </summary>
public class PartnerContractConsentMultiPostWebdDto
{
    /// <summary>
    /// Gets or sets the identifier of the partner product to be involved in the partner contract consent.
    /// </summary>
    public string? ConceptId { get; set; }

    /// <summary>
    /// Gets or sets the ID of the concept instance.
    /// </summary>
    public string? ConceptInstanceId { get; set; }

    /// <summary>
    /// Gets or sets the starting date of the partner contract consent.
    /// </summary>
    public DateTime? StartingDate { get; set; }

    /// <summary>
    /// Gets or sets the expiry date of the partner contract consent.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }
}
