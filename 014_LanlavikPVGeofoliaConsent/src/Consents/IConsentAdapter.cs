/*
 * Declares the consent store operations together with enums describing consent intents, their
 * targets and change kinds. Reads come back paginated or as consent statuses. Writes delete by
 * contract, merge per contract or delete a listed set of concept instances, and each is wrapped in
 * a Result.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent.Consents;

public enum IntentAction
{
    GrantAll,
    GrantAllFarm,
    GrantAllFarmCrop,
    Grant,
    RevokeAll,
    RevokeAllFarm,
    RevokeAllFarmCrop,
    Revoke
}

public enum IntentTarget
{
    Farm,
    Field
}

public enum ChangeType
{
    None,
    Add,
    Update,
    Delete
}



public interface IConsentAdapter
{
    Task<Result<IPaginationOffset<ConsentDTO>>> GetConsentsAsync(ConsentInput consentInput, CancellationToken cancellationToken);
    Task<Result<bool>> DeleteConsentsAsync(List<Guid> contractIds, CancellationToken cancellationToken);
    /// <summary>
    /// Merge takes one domain consent plus separate farm and field lists to add and to delete, all
    /// for a single contract.
    /// </summary>
    Task<Result<bool>> MergeConsentsAsync(Guid contractId, ConsentDTO domainToAdd, List<ConsentDTO> farmsToAdd, List<ConsentDTO> fieldsToAdd, List<ConsentDTO> farmsToDelete, List<ConsentDTO> fieldsToDelete, CancellationToken cancellationToken);
    Task<Result<List<ConsentStatus>>> GetConsentedAsync(IEnumerable<Guid> contractIds, IEnumerable<string> conceptInstanceIds, int conceptId, CancellationToken cancellationToken);
    Task<Result<bool>> DeleteConsentsListAsync(Guid contractId, int domainId, int conceptId, List<Guid> conceptInstanceIds, CancellationToken cancellationToken);
}
