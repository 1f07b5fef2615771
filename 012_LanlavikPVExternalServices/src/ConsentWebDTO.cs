/*
 * Carries one consent record. Contract, concept and concept instance must be set when the object
 * is created, and both dates are optional.
 */
namespace Lanlavik.PV.ExternalServices
{
    public class ConsentWebDTO
    {
        public required Guid ContractId { get; set; }

        public required string ConceptId { get; set; }

        public required string ConceptInstanceId { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? ExpiryDate { get; set; }
    }
}
