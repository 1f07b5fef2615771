/*
 * Carries a request to read one external third, identified by ExternalThirdId, within a domain and
 * contract, for the user who asked; it returns a GetExternalThirdResponse.
 */
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird;

public sealed record GetExternalThirdQuery(int DomainId, Guid AuthenticatedUserId, string ContractCode,
                                           Guid ExternalThirdId) :
    IQuery<GetExternalThirdResponse>, IHaveContractCode, IObjectParameter;
