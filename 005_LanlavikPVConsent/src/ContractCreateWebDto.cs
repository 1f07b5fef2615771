/*
 * Request body for creating a contract under a partner: Name of 1 to 35 characters and Description
 * of 1 to 2000 are required, Version and expiry date optional, and details reuse
 * ContractDetailWebDto, Ids included.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Consent;

public sealed class ContractCreateWebDto
{
	[MaxLength(35)]
	[MinLength(1)]
	[Shared.Required(true)]
	public required string? Name { get; init; }

	[MaxLength(2000)]
	[MinLength(1)]
	[Shared.Required(true)]
	public required string? Description { get; init; }

	/// <summary>
	/// Optional; the converter takes 0 when it is omitted.
	/// </summary>
	[Shared.Required(false)]
	public short? Version { get; init; }

	public DateTime? ExpiryDate { get; init; }

	public ContractDetailWebDto[]? Details { get; init; }

}
