using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.ExternalServices.Consent;

/// <summary>
/// Reads the consent-strategy table: which consents (and at which filtering level) a concept's
/// action rests on. Rows come ordered by filtering concept, then consent concept.
/// </summary>
public interface IConsentStrategyRepository : IReadRepository<ConsentStrategyEntity>
{
}
