using Lanlavik.PV.Shared.Repositories;
namespace Lanlavik.PV.Consent.Infrastructure;

/// <summary>
/// The action codes of the caller's domain.
/// </summary>
public class ActionRepository(ConsentDbContext dbContext) : ReadRepository<ConsentDbContext, ActionEntity>(dbContext), IActionRepository
{
}
