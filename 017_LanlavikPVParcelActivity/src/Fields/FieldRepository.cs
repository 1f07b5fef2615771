/*
 * Reads plot data for one domain. One query returns the ids of plots deleted according to SQL
 * Server change tracking, and the other returns the distinct crops of plots for a harvest year and
 * a set of farms. Both methods run raw SQL through the injected ParcelActivityDbContext, one
 * through an interpolated FormattableString and the other through FromSqlRaw with explicit
 * SqlParameters, and neither loads tracked entities.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.ParcelActivity.Fields.Models;
using Lanlavik.PV.Shared.Repositories;

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;


namespace Lanlavik.PV.ParcelActivity.Fields;

internal sealed class FieldRepository(ParcelActivityDbContext dbContext) :
    ReadRepository<ParcelActivityDbContext, PlotEntity>(dbContext), IFieldRepository
{
    public async Task<IReadOnlySet<Guid>> GetDeletedFieldIdsAsync(
        int domainId,
        DateTime? fromDateTime = null,
        CancellationToken cancellationToken = default)
    {
        // EF Core sends interpolated values in a FormattableString as SQL parameters rather than
        // splicing them into the text. The change rows are first copied into a table variable with
        // their change context cast to text. Only rows whose trailing part of that context equals
        // domainId are kept, so deletions from other domains are dropped.
        FormattableString sqlString = $"""

            DECLARE @Commit BIGINT = PV.GetCTFromDateTime({fromDateTime});

            DECLARE @CT_Result TABLE(Id uniqueIdentifier, ChangeContext nvarchar(200));
            INSERT @CT_Result
            SELECT
                CT.Id,
                CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200))
            FROM CHANGETABLE(CHANGES PV.Plot, @Commit) CT
            WHERE
                CT.SYS_CHANGE_OPERATION = 'D';

            SELECT Id
            FROM @CT_Result
            WHERE
                SUBSTRING(ChangeContext, 38, LEN(ChangeContext) - 37) = {domainId};
        """;

        HashSet<Guid> deletedFieldIds = await DbContext.Database
            .SqlQuery<Guid>(sqlString).ToHashSetAsync(cancellationToken);

        return deletedFieldIds;
    }

    public async Task<List<CropReadModel>> LoadFieldCropsAsync(GetCropsFilters filters, int domainId)
    {
        // The LEFT OUTER JOIN keeps plots that have no matching harvest, which yields a row with
        // null Id and Name. DISTINCT folds plots that share a crop into one row.
        const string sql = """
                SELECT DISTINCT
                    H.Id,
                    H.Name
                FROM PV.Plot P
                LEFT OUTER JOIN
                    PV.Harvest H ON P.CropId = H.Id AND P.DomainId = H.DomainId
                WHERE
                    P.DomainId = @DomainId
                    AND P.HarvestYearId = @HarvestYearId
                    AND P.FarmId IN (SELECT Id FROM @FarmIds)
            """;

        // CropReadModels has no key, so the rows are read without tracking. @FarmIds is passed as
        // a table parameter, and the query reads it through its Id column.
        return await DbContext.CropReadModels.FromSqlRaw(sql,
            new SqlParameter("@DomainId", domainId),
            new SqlParameter("@HarvestYearId", filters.HarvestYearId),
            SqlQueryService.CreateGuidTableParameter("@FarmIds", filters.FarmIds)
        ).AsNoTracking().ToListAsync();
    }
}
