/*
 * Stored partner with init-only scalar fields and three navigation collections for email
 * addresses, contracts and owned domains; the collections default to null despite their
 * non-nullable types.
 */
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent;

public class PartnerEntity : IEntity
{
    public Guid Id { get; init; }

    public int DomainId { get; init; }

    public string Name { get; init; } = null!;

    public short Code { get; init; }

    public virtual ICollection<PartnerDomainComplementEmailAddressEntity> Mailadresses { get; init; } = null!;

    public virtual ICollection<ContractEntity> Contracts { get; init; } = null!;

    public virtual ICollection<PartnerDomainOwnershipEntity> DomainOwnership { get; init; } = null!;
}
