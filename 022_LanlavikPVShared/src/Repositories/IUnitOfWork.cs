/*
 * Contract for one asynchronous save; callers must pass a cancellation token, since none is
 * defaulted.
 */
namespace Lanlavik.PV.Shared.Repositories;

public interface IUnitOfWork
{
    Task SaveChangesAsync(CancellationToken cancellationToken);
}
