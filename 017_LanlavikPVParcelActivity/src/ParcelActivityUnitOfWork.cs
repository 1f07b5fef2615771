/*
 * Commits all pending changes tracked by the injected ParcelActivityDbContext in one
 * SaveChangesAsync call, passing the cancellation token through.
 */
using Lanlavik.PV.ParcelActivity.Abstractions;
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.ParcelActivity;

internal sealed class ParcelActivityUnitOfWork(ParcelActivityDbContext dbContext) : IParcelActivityUnitOfWork
{
    public async Task SaveChangesAsync(CancellationToken cancellationToken)
    {
        await dbContext.SaveChangesAsync(cancellationToken);
    }
}
