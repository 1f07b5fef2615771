/*
 * Declares the service surface for contract consents within a domain: listing contract
 * information, farms and paged fields, saving consents from a farm tree and a field tree, deleting
 * a contract's consents, and generating then sending a partner user's information. Each call is
 * asynchronous and reports through a Result.
 */
using Lanlavik.PV.GeofoliaConsent.Farms;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.GeofoliaConsent;

/// <summary>
/// Consent action for each tree node. The explicit numbers keep each member's value fixed even if
/// members are reordered.
/// </summary>
public enum Action
{
    None = 0,
    Grant = 1,
    Revoke = 2,
    /// <summary>
    /// A farm, crop or field node that is in the tree only to carry its children: the node itself
    /// is neither granted nor revoked.
    /// </summary>
    NothingChanged = 3
}


public interface IGeofoliaConsentService
{
    Task<Result<IReadOnlyList<ContractInfo>>> GetContractInfoAsync(int domainId, CancellationToken cancellationToken);
    Task<Result<IReadOnlyList<Farm>>> GetFarmsAsync(int domainId, Guid contractId, CancellationToken cancellationToken);
    Task<Result<IPaginationOffset<Field>>> GetFieldsAsync(int page, int limit, int domainId, Guid contractId, Guid harvestYearId, List<Guid> farmIds, List<Guid> cropIds, CropFilter cropFilter, CancellationToken cancellationToken);
    Task<Result<bool>> SaveConsentsAsync(RootNode farmTree, RootNode fieldTree, Guid contractId, Guid harvestYearId, int domainId, CancellationToken cancellationToken);
    Task<Result<bool>> DeleteConsentsAsync(Guid contractId, int domainId, CancellationToken cancellationToken);
    Task<Result> GenerateAndSendInformationAsync(PartnerUser partnerUser, CancellationToken cancellationToken);
}
