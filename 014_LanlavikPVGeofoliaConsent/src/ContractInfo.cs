/*
 * Describes one partner contract and whether it is consented. Its identifiers, names and creation
 * date are required at creation, while Details and DomainConsent can be set later and may be null.
 */
using Lanlavik.PV.GeofoliaConsent.Contracts;

namespace Lanlavik.PV.GeofoliaConsent;

public class ContractInfo
{
    public required Guid PartnerId { get; init; }
    public required string PartnerName { get; init; }
    public required Guid ContractId { get; init; }
    public required string ContractName { get; init; }
    public required DateTime CreationDate { get; init; }
    public string? Description { get; init; }
    public required bool Consented { get; init; }
    public List<ContractDetail>? Details { get; set; }
    public Contracts.Consent? DomainConsent { get; set; }
}
