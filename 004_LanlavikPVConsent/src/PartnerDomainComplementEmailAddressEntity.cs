/*
 * Stores one email address of a partner, linked by PartnerId, with an optional navigation back to
 * the partner.
 */
using Lanlavik.PV.Consent;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent;

public class PartnerDomainComplementEmailAddressEntity : IEntity
{
    public Guid PartnerId { get; set; }
    public String Email { get; set; } = null!;

    public PartnerEntity? Partner { get; set; }
}
