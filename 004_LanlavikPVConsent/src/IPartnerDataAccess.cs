/*
 * Synchronous partner storage whose calls all wrap their outcome in BusinessResult: load, insert,
 * update, delete, name checks and code allocation.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Consent
{
  public interface IPartnerDataAccess
  {
    BusinessResult<List<Partner>> Load(List<Guid> partnerIds);
    BusinessResult<int> Delete(Guid id);
    BusinessResult Insert(List<Partner> partners);
    BusinessResult<short> GetMinCodeAvailable(List<short> codesUsed);
    BusinessResult Update(Partner partner);
    BusinessResult<bool> IsParnterNameAlreadyExist(Partner partner);
  }
}
