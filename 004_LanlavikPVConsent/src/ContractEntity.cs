using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Consent;

/// <summary>
/// Represents the consent contract entity.
/// </summary>
public record ContractEntity : IEntity
{
    /// <summary>Database identifier.</summary>
    public Guid Id { get; set; }
    /// <summary>Partner identifier.</summary>
    public Guid PartnerId { get; set; }
    /// <summary>Domain identifier.</summary>
    public int DomainId { get; set; }
    /// <summary>Date and time of creation.</summary>
    public DateTime CreationTime { get; set; }
    /// <summary>Expiration date and time.</summary>
    public DateTime? ExpirationTime { get; set; }
    /// <summary>Date and time of last modification.</summary>
    public DateTime? ModificationTime { get; set; }
    /// <summary>Description.</summary>
    public string? Description { get; set; }
    /// <summary>Name.</summary>
    public string Name { get; set; }
    /// <summary>Version.</summary>
    public short Version { get; set; }
    /// <summary>List of consents included in the contract</summary>
    public ICollection<ContractDetailEntity> ContractDetails { get; set; }
    /// <summary>Partner</summary>
    public PartnerEntity Partner { get; set; }

    /// <summary>
    /// Constructor
    /// </summary>
    public ContractEntity()
    {
        // Starts with an empty list so a newly built entity never has a null ContractDetails, and
        // callers can add consents without a null check.
        ContractDetails = new List<ContractDetailEntity>();
    }
}
