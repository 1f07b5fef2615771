/*
 * Synchronous contract storage: looks contracts up by an optional filter or by ids, lists action
 * codes, and adds, updates or deletes contracts.
 */
namespace Lanlavik.PV.Consent
{
  public interface IContractDataAccess
  {
    List<Contract> GetContract(ContractEntityParameter parameters = null);
    List<Contract> GetContracts(List<Guid> contractIds);
    Contract Add(Guid partnerId, Contract contract);
    HashSet<string> GetActionCodes();
    Contract Update(Guid contractId, Contract contract);
    void DeleteContract(Guid contractId);
  }
}
