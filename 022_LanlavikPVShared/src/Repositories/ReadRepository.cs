/*
 * Gives derived repositories read queries over one entity set. Every list query starts from Query,
 * which skips tracking unless track is set and applies the optional predicate. The query then
 * loads all rows, pages them after sorting, or orders them with a caller's function.
 */
using System.Linq.Expressions;
using Lanlavik.PV.Shared.Entities;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.Shared.Repositories;

/// <summary>
/// EF Core implementation of <see cref="IReadRepository{TEntity}"/> over one DbSet of a context.
/// </summary>
public abstract class ReadRepository<TDbContext, TEntity> : IReadRepository<TEntity>
    where TDbContext : DbContext
    where TEntity : class, IEntity
{
    protected ReadRepository(TDbContext dbContext)
    {
        DbContext = dbContext;
        // The set is taken once from the given context. The repository never disposes that
        // context.
        DbSet = dbContext.Set<TEntity>();
    }

    protected TDbContext DbContext { get; }

    protected DbSet<TEntity> DbSet { get; }

    public virtual async Task<IPaginationOffset<TEntity>> GetAllWithOffsetPaginationAsync(
        PaginationParameter? pagination,
        Expression<Func<TEntity, bool>>? predicate = null,
        bool track = false,
        CancellationToken cancellationToken = default)
    {
        var query = Query(predicate, track);
        // Without pagination, all rows are loaded and returned as one page; 37 rows give
        // Create(all, 37, 37, 1).
        if (pagination is null)
        {
            var all = await query.ToListAsync(cancellationToken);
            return PaginationOffset<TEntity>.Create(all, all.Count, all.Count, 1);
        }

        // Sorting comes before ToOffsetPageAsync, so the slice taken follows the requested order.
        return await query
            .OrderByMultiple(pagination.Sort)
            .ToOffsetPageAsync(pagination.Page, pagination.Limit, cancellationToken);
    }

    public virtual async Task<List<TEntity>> GetAllAsync(
        Expression<Func<TEntity, bool>>? predicate = null,
        Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>>? orderBy = null,
        bool track = false,
        CancellationToken cancellationToken = default)
    {
        var query = Query(predicate, track);
        if (orderBy is not null)
            query = orderBy(query);
        return await query.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// ExistsAsync and GetByIdAsync go straight to DbSet and take no track flag. FindAsync returns
    /// an entity already tracked by the context first; otherwise it queries and tracks the result.
    /// </summary>
    public virtual Task<bool> ExistsAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default)
        => DbSet.AnyAsync(predicate, cancellationToken);

    public virtual async Task<TEntity?> GetByIdAsync(object id, CancellationToken cancellationToken = default)
        => await DbSet.FindAsync([id], cancellationToken);

    private IQueryable<TEntity> Query(Expression<Func<TEntity, bool>>? predicate, bool track)
    {
        // Untracked entities are not saved by SaveChangesAsync when changed, so callers who mean
        // to update must pass track.
        IQueryable<TEntity> query = track ? DbSet : DbSet.AsNoTracking();
        return predicate is null ? query : query.Where(predicate);
    }
}
