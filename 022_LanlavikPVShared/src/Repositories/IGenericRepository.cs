using System.Linq.Expressions;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.Shared.Repositories;

/// <summary>
/// Writes of one entity set. Its members are not in <see cref="IReadRepository{TEntity}"/>, so a
/// repository may take both interfaces without ambiguous calls.
/// </summary>
public interface IGenericRepository<TEntity> where TEntity : class, IEntity
{
    /// <summary>
    /// Adds the entity to the unit of work; it is written by <see cref="SaveChangesAsync"/>.
    /// </summary>
    Task AddAsync(TEntity entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes every entity matching <paramref name="predicate"/> in the store at once (no
    /// <see cref="SaveChangesAsync"/> needed) and returns how many were deleted.
    /// </summary>
    Task<int> DeleteAsync(Expression<Func<TEntity, bool>> predicate, CancellationToken cancellationToken = default);

    Task SaveChangesAsync(CancellationToken cancellationToken = default);
}
