/*
 * Carries one contract detail, Id included, both in requests and in responses; ConceptId is a
 * string here, and a present ConceptActionCodes array must hold at least one code.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Consent;

public sealed class ContractDetailWebDto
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
	public string? ConceptId { get; init; }

	[MinLength(1)]
	[Shared.Required(false)]
	public string[]? ConceptActionCodes { get; init; }
}
