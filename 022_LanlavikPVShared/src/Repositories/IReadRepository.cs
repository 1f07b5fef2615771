using System.Linq.Expressions;
using Lanlavik.PV.Shared.Entities;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.Shared.Repositories;

/// <summary>
/// Reads of one entity set.
/// </summary>
public interface IReadRepository<TEntity> where TEntity : class, IEntity
{
    /// <summary>
    /// One page of the entities matching <paramref name="predicate"/> (all when null), sorted by
    /// <see cref="PaginationParameter.Sort"/> ("Name" or "Name.asc,Date.desc"). A null
    /// <paramref name="pagination"/> returns every match in one page.
    /// </summary>
    Task<IPaginationOffset<TEntity>> GetAllWithOffsetPaginationAsync(
        PaginationParameter? pagination,
        Expression<Func<TEntity, bool>>? predicate = null,
        bool track = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Every entity matching <paramref name="predicate"/> (all when null), in the order given by
    /// <paramref name="orderBy"/> when one is given.
    /// </summary>
    Task<List<TEntity>> GetAllAsync(
        Expression<Func<TEntity, bool>>? predicate = null,
        Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>>? orderBy = null,
        bool track = false,
        CancellationToken cancellationToken = default);

    Task<bool> ExistsAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

    /// <summary>
    /// The entity with this primary key, or null.
    /// </summary>
    Task<TEntity?> GetByIdAsync(object id, CancellationToken cancellationToken = default);
}
