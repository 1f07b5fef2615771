/*
 * Variety returned by both the single and the list variety queries; its init-only properties set
 * its identifiers, names, species and reference data only when it is created.
 */
namespace Lanlavik.PV.ExternalServices.Business.Varieties;

public class Variety
{
    public Guid Id { get; init; }
    public string Name { get; init; } = default!;
    public string Code { get; init; } = default!;
    public int BotanicalSpeciesId { get; init; }
    public string BotanicalSpeciesName { get; init; } = default!;
    public Guid ReferenceId { get; init; }
    public string ReferenceCode { get; init; } = default!;
    public string ReferenceName { get; init; } = default!;
}
