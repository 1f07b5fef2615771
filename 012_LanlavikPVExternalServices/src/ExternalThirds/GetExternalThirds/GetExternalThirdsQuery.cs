using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.PV.ExternalServices.Common;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;

/// <inheritdoc />
public sealed record GetExternalThirdsQuery(int DomainId, Guid AuthenticatedUserId, string ContractCode, int Page = 1, int Limit = 50, string Sort = "") : IQuery<IPaginationOffset<GetExternalThirdResponse>>, IHaveContractCode, IObjectParameter, IPaginationRequest
{
}
