/*
 * Strategy contract for fetching one external third. Initialize takes the query, and the strategy
 * exposes a contract id, concept and action next to its single-item result.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird.Abstractions;

public interface IGetExternalThirdQueryStrategy : IStrategy<GetExternalThirdResponse>
{
    Guid ContractId { get; }

    Concept Concept { get; }

    ActionStrategy ActionToRealize { get; }

    void Initialize(GetExternalThirdQuery query);
}
