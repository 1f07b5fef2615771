/*
 * Reads consent strategies with offset paging, always ordered by filtering concept and then by
 * consent concept. The total is counted on the filtered, ordered query before the page is cut. A
 * null pagination returns every row as one page.
 */
using System.Linq.Expressions;
using Lanlavik.PV.ExternalServices;
using Lanlavik.PV.ExternalServices.Consent;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Repositories;
using Microsoft.EntityFrameworkCore;

namespace PV.ExternalServices.Api.DataAccess.Database;

/// <summary>
/// Consent strategies read from the external services' database.
/// </summary>
internal sealed class ConsentStrategyRepository(ExternalServicesDbContext dbContext)
    : ReadRepository<ExternalServicesDbContext, ConsentStrategyEntity>(dbContext), IConsentStrategyRepository
{
    /// <summary>
    /// As the base, with the rows ordered by filtering concept then consent concept, the order the
    /// consent tool relies on.
    /// </summary>
    public override async Task<IPaginationOffset<ConsentStrategyEntity>> GetAllWithOffsetPaginationAsync(
        PaginationParameter? pagination,
        Expression<Func<ConsentStrategyEntity, bool>>? predicate = null,
        bool track = false,
        CancellationToken cancellationToken = default)
    {
        // The query is not tracked by default, so the context does not watch the returned entities
        // unless track is true.
        IQueryable<ConsentStrategyEntity> query = track ? DbSet : DbSet.AsNoTracking();
        if (predicate is not null)
            query = query.Where(predicate);
        query = query.OrderBy(e => e.FilteringConceptId).ThenBy(e => e.ConsentConceptId);

        int total = await query.CountAsync(cancellationToken);
        // Without pagination, the limit is set to the total and the page to 1, so a single page
        // holds every row.
        if (pagination is null)
            return PaginationOffset<ConsentStrategyEntity>.Create(await query.ToListAsync(cancellationToken), total, total, 1);

        // Page is one-based, so Page 3 with Limit 20 skips 40 rows and returns rows 41 to 60,
        // counted in the fixed order set above.
        List<ConsentStrategyEntity> page = await query
            .Skip((pagination.Page - 1) * pagination.Limit)
            .Take(pagination.Limit)
            .ToListAsync(cancellationToken);
        return PaginationOffset<ConsentStrategyEntity>.Create(page, total, pagination.Limit, pagination.Page);
    }
}
