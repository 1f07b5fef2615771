/*
 * Update body for the version 2.0 and 3.0 PUT actions: same fields and limits as the create body,
 * but Details has a public setter so it can be replaced after binding.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Consent;

public sealed class ContractUpdateWebDto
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

	public ContractDetailWebDto[]? Details { get; set; }

}
