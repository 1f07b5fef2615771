/*
 * Strategy contract for fetching one page of external thirds. Initialize takes the list query, and
 * the strategy exposes the contract id, concept and action it carries.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds.Abstractions;

public interface IGetExternalThirdsQueryStrategy : IGetStrategy<IPaginationOffset<GetExternalThirdResponse>>
{
    Guid ContractId { get; }

    Concept Concept { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetExternalThirdsQuery query);
}
