/*
 * Adds writes to ReadRepository over the same DbSet. AddAsync only stages the entity in the
 * context, so nothing is stored until SaveChangesAsync runs. DeleteAsync, by contrast, runs a
 * set-based delete in the database at once, outside change tracking.
 */
using System.Linq.Expressions;
using Lanlavik.PV.Shared.Entities;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Shared.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IReadRepository{TEntity}"/> and
/// <see cref="IGenericRepository{TEntity}"/> over one DbSet of a context.
/// </summary>
public abstract class GenericRepository<TDbContext, TEntity> : ReadRepository<TDbContext, TEntity>, IGenericRepository<TEntity>
    where TDbContext : DbContext
    where TEntity : class, IEntity
{
    protected GenericRepository(TDbContext dbContext) : base(dbContext)
    {
    }

    public virtual async Task AddAsync(TEntity entity, CancellationToken cancellationToken = default)
        => await DbSet.AddAsync(entity, cancellationToken);

    /// <summary>
    /// Returns the number of rows deleted. Entities of those rows that the context already tracks
    /// stay tracked.
    /// </summary>
    public virtual Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        => DbSet.Where(predicate).ExecuteDeleteAsync(cancellationToken);

    public virtual Task SaveChangesAsync(CancellationToken cancellationToken = default)
        => DbContext.SaveChangesAsync(cancellationToken);
}
