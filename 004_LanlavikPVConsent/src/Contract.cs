namespace Lanlavik.PV.Consent;

/// <summary>
/// Represents a contract in business layer 
/// </summary>
public sealed record Contract
{
    /// <inheritdoc cref="ContractEntity.Id" />
    public Guid Id { get; init; }

    /// <inheritdoc cref="ContractEntity.PartnerId" />
    public Guid PartnerId { get; init; }

    /// <inheritdoc cref="ContractEntity.Name" />
    public required string Name { get; init; }

    /// <inheritdoc cref="ContractEntity.Description" />
    public required string Description { get; init; }

    /// <inheritdoc cref="ContractEntity.Version" />
    public required short Version { get; init; }

    /// <inheritdoc cref="ContractEntity.CreationTime" />
    public DateTime? CreationDate { get; init; }

    /// <inheritdoc cref="ContractEntity.ExpirationTime" />
    public DateTime? ExpiryDate { get; init; }

    /// <inheritdoc cref="ContractEntity.ModificationTime" />
    public DateTime? ModificationDate { get; init; }

    /// <inheritdoc cref="ContractEntity.ContractDetails" />
    public ContractDetail[] Details { get; init; }

    /// <summary>
    /// Creation date must be less than expiry date
    /// </summary>
    public bool CreationDateIsSuperiorThanExpiryDate()
    {
        // Lifted nullable comparison: when either date is null the result is false, so a contract
        // without an expiry date never reports this conflict.
        return this.CreationDate > this.ExpiryDate;
    }

    /// <summary>
    /// Check if contract is expired
    /// </summary>
    public bool IsExpired()
    {
        // Both sides drop the time of day and use the local clock. A contract with no expiry date
        // never counts as expired.
        return this.ExpiryDate.HasValue ? this.ExpiryDate.Value.Date.IsLessThanOrEqualTo(DateTime.Now.Date) : false;
    }
}
