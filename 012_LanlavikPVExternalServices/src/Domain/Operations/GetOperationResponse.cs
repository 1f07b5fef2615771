/*
 * Immutable result for one operation, with its required id, name and kind ids plus optional
 * display fields.
 */
namespace Lanlavik.PV.ExternalServices.Domain.Operations;

public sealed record GetOperationResponse
{
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public required int KindId { get; init; }
    public required int SupportKindId { get; init; }
    /// <summary>
    /// Nullable, so an operation may have no reference.
    /// </summary>
    public Guid? ReferenceId { get; init; }
    public string ReferenceName { get; init; }
    public string KindName { get; init; }
}
