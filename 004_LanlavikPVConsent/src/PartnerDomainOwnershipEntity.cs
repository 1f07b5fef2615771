/*
 * Links a partner to one domain id it owns, with an optional navigation back to the partner.
 */
using Lanlavik.PV.Consent;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent;

public class PartnerDomainOwnershipEntity : IEntity
{    
    public Guid PartnerId { get; set; }
    public int DomainId { get; set; }

    public PartnerEntity? Partner { get; set; }
}
