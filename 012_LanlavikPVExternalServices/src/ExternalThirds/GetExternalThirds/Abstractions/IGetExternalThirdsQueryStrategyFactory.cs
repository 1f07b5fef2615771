/*
 * Builds, asynchronously, the list strategy for a given external thirds query.
 */
namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds.Abstractions;

public interface IGetExternalThirdsQueryStrategyFactory
{
    Task<IGetExternalThirdsQueryStrategy> CreateAsync(GetExternalThirdsQuery query);
}
