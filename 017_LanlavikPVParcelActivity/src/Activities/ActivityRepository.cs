/*
 * Reads parcel activities (ActionEntity rows) from the ParcelActivityDbContext and returns them as
 * DTOs or small projections. GetActivitiesAsync builds one query from the criteria, adding a
 * filter for each criterion that is set, then sorts and pages it and maps the page with Mapster.
 * GetSortProperty turns a sort key into the property expression used for ordering. The single-item
 * methods query by id without tracking. Deleted ids are read from SQL Server change tracking with
 * a raw SQL query, not from the entity set.
 */
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.ParcelActivity.Activities.Extensions;
using Lanlavik.PV.Shared.Pagination;
using Microsoft.EntityFrameworkCore;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.GetActivitiesFilters;
using Lanlavik.PV.Shared.Repositories;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using System.Linq.Expressions;

namespace Lanlavik.PV.ParcelActivity.Activities;

/// <inheritdoc cref="IActivityRepository"/>
internal sealed class ActivityRepository : ReadRepository<ParcelActivityDbContext, ActionEntity>,
	IActivityRepository
{
	/// <summary>
	/// Mapster mapper, set once in the constructor and used to turn entities into ActionDTO
	/// results.
	/// </summary>
	private MapsterMapper.IMapper _mapper;

	/// <summary>
	/// Constructeur de <see cref="ActivityRepository"/>
	/// </summary>
	/// <param name="dbContext">Le contexte de base de données</param>
	/// <param name="mapper">Le mapper</param>
	public ActivityRepository(ParcelActivityDbContext dbContext, MapsterMapper.IMapper mapper) : base(dbContext)
	{
		_mapper = mapper;
	}

	/// <inheritdoc cref="IActivityRepository.GetActivitiesAsync"/>
	public async Task<IPaginationOffset<ActionDTO>> GetActivitiesAsync(GetActivitiesCriteria criteria, CancellationToken cancellationToken = default)
	{
		// The domain filter is always applied; each criterion below only narrows this query
		// further, so all filters that are set combine with AND.
		IQueryable<ActionEntity> qp = DbSet.Where(action => action.DomainId == criteria.DomainId);

		if (!GuidHelper.IsNullOrEmpty(criteria.HarvestYearId))
		{
			qp = qp.Where(action => action.HarvestYearId == criteria.HarvestYearId);
		}

		// Keeps an action if any plot of any of its supports has an Id in FieldIds; a null or
		// empty list skips the filter.
		if (criteria.FieldIds?.Count > 0)
			qp = qp.Where(action => action.ActionSupports.SelectMany(actionSupport => actionSupport.Support.Plots)
				.Any(plot => criteria.FieldIds.Contains(plot.Id)));

		if (criteria.OperationIds?.Count > 0)
			qp = qp.Where(action => criteria.OperationIds.Contains(action.OperationId));

		// Same test as the field filter, but against each plot's FarmId; when both lists are set,
		// an action must match both.
		if (criteria.FarmIds?.Count > 0)
			qp = qp.Where(action => action.ActionSupports.SelectMany(actionSupport => actionSupport.Support.Plots)
				.Any(plot => criteria.FarmIds.Contains(plot.FarmId)));

		// Keeps an action only if all bits of its status are inside the requested flags; e.g. with
		// flags 1 and 2 requested (3), status 2 passes (2 & 3 = 2) and status 4 fails (4 & 3 = 0).
		if (criteria.Status != ActionStatuses.Undefined)
			qp = qp.Where(action => (int)((int)action.ActionStatusId & (int)criteria.Status)
				== (int)action.ActionStatusId);
		if (criteria.ActivityIds?.Count > 0)
			qp = qp.Where(action => criteria.ActivityIds.Contains(action.Id));

		// Keeps actions whose last user modification is at or after FromDateTime; a null value
		// applies no date limit.
		if (criteria.FromDateTime != null)
			qp = qp.Where(action => action.LastUserModificationUTCDate >= criteria.FromDateTime);

		if (criteria?.FieldIds is { Count: > 0 } || criteria?.FarmIds is { Count: > 0 }) 
		{
			// The filtered ThenInclude loads only the plots matching both id lists, where a null
			// or empty list sets no limit, so the returned supports carry only the plots that
			// matched.
			qp = qp
				.Include(a => a.ActionSupports)
				.ThenInclude(asup => asup.Support)
				.ThenInclude(s => s.Plots.Where(p =>
					(criteria.FieldIds == null || criteria.FieldIds.Count == 0 || criteria.FieldIds.Contains(p.Id))
					&& (criteria.FarmIds == null || criteria.FarmIds.Count == 0 || criteria.FarmIds.Contains(p.FarmId))));
		}

		// Split queries run a separate SQL statement for each included collection; ordering comes
		// before paging so that page boundaries follow the requested sort.
		IPaginationOffset<ActionEntity> x = await qp
			.IncludeByLoadingLevel(ActivityLoadingLevel.Low)
			.AsNoTracking()
			.AsSplitQuery()
			.OrderByMultiple(criteria.PaginationParameter.Sort, GetSortProperty)
			.ToOffsetPageAsync(criteria.PaginationParameter.Page, criteria.PaginationParameter.Limit, cancellationToken);

		return _mapper.Map<PaginationOffset<ActionDTO>>(x);
	}

	/// <inheritdoc cref="IActivityRepository.GetActivityAsync"/> 
	public async Task<ActionDTO?> GetActivityAsync(Guid activityId, ActivityLoadingLevel loadingLevel = ActivityLoadingLevel.Low, CancellationToken cancellationToken = default)
	{
		ActionEntity? entity = await DbSet
			.Where(a => a.Id == activityId)
			.IncludeByLoadingLevel(loadingLevel)
			.AsNoTracking()
			.AsSplitQuery()
			.FirstOrDefaultAsync(cancellationToken);
		// Returns null when no action has this id instead of mapping an empty result.
		return entity != null ? _mapper.Map<ActionDTO>(entity) : null;
	}

	/// <summary>
	/// Returns null both when the action does not exist and when its FarmGroupId is null.
	/// </summary>
	public Task<Guid?> GetActivityFarmGroupIdAsync(Guid activityId, CancellationToken cancellationToken = default)
		=> DbSet
			.Where(action => action.Id == activityId)
			.Select(action => action.FarmGroupId)
			.FirstOrDefaultAsync(cancellationToken);

	public Task<bool> ActivityExistAsync(Guid activityId, CancellationToken cancellationToken = default)
		=> DbSet
			.AnyAsync(action => action.Id.Equals(activityId), cancellationToken);

	public async Task<IEnumerable<HarvestMovement>> GetActivityHarvestMovementsAsync(Guid activityId, CancellationToken cancellationToken)
	{
		// The projection runs in SQL, so the navigation properties become joins without any
		// Include; a null Quantity becomes 0 and FieldId takes the first plot of the support.
		List<HarvestMovement> movements = await DbContext.ActionSupportHarvestMovements
			.Where(ashm => ashm.ActionId.Equals(activityId))
			.Select(x => new HarvestMovement()
			{
				Id = x.Id,
				Code = x.Code,
				Quantity = x.Quantity ?? 0,
				ExternalThirdPartyId = x.ThirdId,
				HarvestProductId = x.HarvestId,
				UnitId = x.ActionSupportHarvest.UnitId,
				FieldId = x.ActionSupportHarvest.ActionSupport.Support.Plots.First().Id
			}).ToListAsync(cancellationToken);

		return movements;
	}

	/// <inheritdoc cref="IActivityRepository.GetDeletedActivityIdsAsync(int, DateTime?, CancellationToken)"/>
	public async Task<IReadOnlySet<Guid>> GetDeletedActivityIdsAsync(int domainId, DateTime? fromDateTime = null,
		CancellationToken cancellationToken = default)
	{
		// Interpolated values in a FormattableString are sent by SqlQuery as parameters; deleted
		// Action rows found by CHANGETABLE from the computed version are kept only when their
		// change context, from character 38 on, equals domainId.
		FormattableString sql = $@"
            DECLARE @Commit BIGINT = PV.GetCTFromDateTime({fromDateTime});

            DECLARE @CT_Result TABLE(Id uniqueIdentifier, ChangeContext nvarchar(200));
            INSERT @CT_Result
            SELECT
                CT.Id,
                CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200))
            FROM CHANGETABLE(CHANGES PV.Action, @Commit) CT
            WHERE
                CT.SYS_CHANGE_OPERATION = 'D';

            SELECT Id
            FROM @CT_Result
            WHERE
                SUBSTRING(ChangeContext, 38, LEN(ChangeContext) - 37) = {domainId};
        ";

		// Collecting into a hash set merges any repeated ids into one entry.
		return await DbContext.Database.SqlQuery<Guid>(sql).ToHashSetAsync(cancellationToken);
	}

	#region Private methods
	/// <summary>
	/// Méthode de tri privée, pour le tri par propriété de type  <see cref="ActionEntity"/>
	/// en fonction d'un filtre passé en paramètre
	/// </summary>
	/// <param name="originSortOrder">Propriété de tri de la requête</param>
	/// <returns>Expression lambda qui retourne la propriété attendue en fonction de la propriété de tri</returns>
	private static Expression<Func<ActionEntity, object>> GetSortProperty(string? originSortOrder = null)
	{
		// Matching ignores case, so "StartingDate" and "startingdate" both select StartingDate; a
		// null or unknown key sorts by Id.
		return originSortOrder?.ToLower() switch
		{
			// On retourne une propriété de type 'object' car c'est nécessaire pour
			// le code de tri dynamique

			"id" => action => action.Id,
			"operationid" => action => action.OperationId,
			"harvestyearid" => action => action.HarvestYearId,
			"farmgroupid" => action => action.FarmGroupId,
			"motivationid" => action => action.MotivationId,
			"motivationcomment" => action => action.MotivationComment,
			"startingdate" => action => action.StartingDate,
			"endingdate" => action => action.EndingDate,
			"duration" => action => action.Duration,
			"status" => action => action.ActionStatusId,
			"comment" => action => action.Comment,
			"drenchvolume" => action => action.DrenchVolume,
			"temperature" => action => action.ActionWeather.Temperature,
			"hygrometry" => action => action.ActionWeather.Hygrometry,
			"threedaysprecipitation" => action => action.ActionWeather.ThreeDaysPrecipitation,
			"windspeed" => action => action.ActionWeather.WindSpeed,
			"winddirection" => action => action.ActionWeather.WindDirection,
			"weather" => action => action.ActionWeather.WeatherKindId,
			"sourcecode" => action => action.IsBellatroPreco,
			"incorporationdelayid" => action => action.BurryingDelayId,
			"incorporationmodeid" => action => action.BurryingModeId,
			_ => action => action.Id
		};
	}
	#endregion
}
