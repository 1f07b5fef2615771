/*
 * Holds one contract detail with its concept and action codes; ContractService rejects contracts
 * whose details name unknown action codes.
 */
namespace Lanlavik.PV.Consent
{
    public sealed class ContractDetail
    {
        public Guid Id { get; init; }

        public required string Name { get; init; }

        public required string Description { get; init; }

        public required string ConceptId { get; init; }

        public required string[] ConceptActionCodes { get; init; }
    }
}
