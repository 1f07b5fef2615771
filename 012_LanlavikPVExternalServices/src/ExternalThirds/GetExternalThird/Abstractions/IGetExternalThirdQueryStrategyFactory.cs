/*
 * Builds, asynchronously, the strategy for fetching one external third from a given query.
 */
using Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirdsShared;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThird.Abstractions;

public interface IGetExternalThirdQueryStrategyFactory
{
    Task<IGetExternalThirdQueryStrategy> CreateAsync(GetExternalThirdQuery query);
}
