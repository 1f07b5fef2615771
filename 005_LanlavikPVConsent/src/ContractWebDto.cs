/*
 * Response shape filled by ContractConverter from a stored contract; CreationDate is not nullable,
 * which is why the converter demands one, while expiry and modification dates may be absent.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Consent;

public sealed class ContractWebDto
{
	public Guid Id { get; init; }

	[MaxLength(35)]
	[MinLength(1)]
	[Shared.Required(true)]
	public required string? Name { get; init; }

	[MaxLength(2000)]
	[MinLength(1)]
	[Shared.Required(true)]
	public required string? Description { get; init; }

	[Shared.Required(false)]
	public short? Version { get; init; }

	public DateTime CreationDate { get; init; }

	public DateTime? ExpiryDate { get; init; }

	public DateTime? ModificationDate { get; init; }

	public ContractDetailWebDto[]? Details { get; set; }
}
