/*
 * Declares bulk claim editing: add and update take a ClaimCollection, delete takes a list of ids,
 * and all three return BusinessResult, while LoadClaims needs a filter and an explicit
 * ConnectBase.
 */
namespace Lanlavik.PV.Core.List.Claim
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.List.Claim;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputClaimService.</summary>
    public interface IInputClaimService
    {
        BusinessResult AddClaims(ClaimCollection claims);

        BusinessResult DeleteClaims(List<System.Guid> claimIds);

        BusinessResult<ClaimCollection> LoadClaims(ClaimFilter claimFilter, ConnectBase connect);

        BusinessResult UpdateClaims(ClaimCollection claims);
    }
}
