namespace Lanlavik.PV.Consent;

/// <summary>
/// Extension methods that map domain-partner entities to the web DTO.
/// </summary>
public static class DomainConverter
{
    /// <summary>
    /// Convert a <see cref="DomainPartner"/> to a <see cref="DomainWebDTO"/>
    /// </summary>
    public static DomainWebDTO ToDTO(this DomainPartner partner)
    {
        // Only the domain id and partner id are copied; no other fields reach the response.
        return new DomainWebDTO() {
            OwnershipDomainId = partner.DomainId,
            OwnershipPartnerId = partner.PartnerId,
        };

    }
}
