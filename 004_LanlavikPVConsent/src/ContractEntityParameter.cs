/*
 * Holds optional contract search criteria, each pairing a value with a flag that GetContracts sets
 * only for non-empty values.
 */
namespace Lanlavik.PV.Consent
{
    public class ContractEntityParameter
    {
        public (bool UseForDataAccess, Guid PartnerId) PartnerId { get; init; }
        
        public (bool UseForDataAccess, string ContractName) ContractName { get; init; }
        
        public (bool UseForDataAccess, Guid ContractId) ContractId { get; init; }
    }
}
