/*
 * Serves partners: asynchronous Result-returning lookups by id or id list sit beside synchronous
 * BusinessResult calls, marked obsolete, that load, create, delete or update.
 */
using Lanlavik.Data;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent
{
  public interface IPartnerService
  {
    [Obsolete("Ne plus utiliser de Dal, passer par le repo + entityFramework pur du requêtage simple")]
    BusinessResult<List<Partner>> Load();

    /// <summary>
    /// Async counterpart to Load, narrowed to the given ids; the list comes back wrapped in Result.
    /// </summary>
    Task<Result<List<Partner>>> GetPartnersAsync(List<Guid> partnerIds, CancellationToken cancellationToken);

    Task<Result<Partner>> GetPartnerByIdAsync(Guid id, CancellationToken cancellationToken);

    [Obsolete("il faut maintenant passre par le patterne Result , asynchronicité + passer par EF")]
    BusinessResult<List<Partner>> LoadWithCreation(List<Partner> partners);

    [Obsolete("il faut maintenant passre par le patterne Result , asynchronicité + passer par EF")]
    BusinessResult Delete(Guid id);

    [Obsolete("il faut maintenant passre par le patterne Result , asynchronicité + passer par EF")]
    BusinessResult<Partner> Update(Partner partner);
  }
}
