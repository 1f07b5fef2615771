using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.Consent;

/// <summary>
/// DTO for GetPartnerDomainOwnership
/// </summary>
public class InputGetPartnerDomainOwnershipWebDTO
{
    /// <summary>
    /// partner id
    /// </summary>
    [FromQuery]
    public required Guid? PartnerId { get; set; }

    /// <summary>
    /// domain id
    /// </summary>
    [FromQuery]
    public required int? OwnershipDomainId { get; set; }
}
