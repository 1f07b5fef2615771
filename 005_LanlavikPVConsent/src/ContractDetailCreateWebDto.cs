/*
 * Describes one contract detail without an Id, with name and description bounded as for contracts
 * and an optional numeric ConceptId and action codes.
 */
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Consent;

public sealed class ContractDetailCreateWebDto
{

	[MaxLength(35)]
	[MinLength(1)]
	[Shared.Required(true)]
	public required string? Name { get; init; }

	[MaxLength(2000)]
	[MinLength(1)]
	[Shared.Required(true)]
	public required string? Description { get; init; }

	[Shared.Required(false)]
	public short? ConceptId { get; init; }

	[Shared.Required(false)]
	public string[]? ConceptActionCodes { get; init; }
}
