/*
 * Defines the contract data shapes: a versioned, dated contract, its detail entries, each tied to
 * a concept and its action codes, and an optional domain consent with a concept instance and
 * validity window.
 */
namespace Lanlavik.PV.GeofoliaConsent.Contracts;

public class Contract
{
    public Guid Id { get; init; }

    public string? Name { get; init; }

    public string? Description { get; init; }

    public short? Version { get; init; }
    
    public DateTime CreationDate { get; init; }

    public DateTime? ExpiryDate { get; init; }
    
    public DateTime? ModificationDate { get; init; }

    /// <summary>
    /// Details and DomainConsent have setters, unlike the init-only members, so they can be
    /// attached after the contract is built.
    /// </summary>
    public List<ContractDetail>? Details { get; set; }

    public Consent? DomainConsent { get; set; }
}

public sealed class ContractDetail
{
    public Guid Id { get; init; }

    public string? Name { get; init; }

    public string? Description { get; init; }
    
    public string? ConceptId { get; init; }

    public string[]? ConceptActionCodes { get; init; }
}

public sealed class Consent
{
    public string? ConceptId { get; init; }

    public string? ConceptInstanceId { get; init; }
    
    public DateTime? StartingDate { get; init; }

    public DateTime? ExpiryDate { get; init; }
}
