/*
 * Turns an action's supports and supplies into seed/plant activity records, and resolves batch
 * numbers back from such records. The first ToActivitySeedsPlantsAsync overload asks the supply
 * service to group supply ids by category and keeps only the Seed group. The second overload loads
 * cached seed/plant data, then looks up units, batch number codes, per-plot worked field details
 * and Pmg values. It merges them into one SeedPlantActivity per loaded seed/plant.
 * GetBatchNumbersFromSeedsPlantsAsync flattens the batch number codes of such activities and
 * resolves them through the batch number adapter.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

internal sealed class ActivitySeedPlantService : IActivitySeedPlantService
{
	/// <summary>
	/// The same category both selects the id group and is written, cast to int, into each
	/// activity's SupplyCategory.
	/// </summary>
	private const SupplyCategories SeedPlantCategory = SupplyCategories.Seed;
	private readonly IActivitySupplyService _activitySupplyService;
	private readonly ISeedPlantAdapter _seedPlantAdapter;
	private readonly IUnitAdapter _unitAdapter;
	private readonly IBatchNumberAdapter _batchNumberAdapter;

	public ActivitySeedPlantService(IActivitySupplyService activitySupplyService, ISeedPlantAdapter seedPlantAdapter, IUnitAdapter unitAdapter, IBatchNumberAdapter batchNumberAdapter)
	{
		_activitySupplyService = activitySupplyService;
		_seedPlantAdapter = seedPlantAdapter;
		_unitAdapter = unitAdapter;
		_batchNumberAdapter = batchNumberAdapter;
	}

	public async Task<IReadOnlyCollection<SeedPlantActivity>> ToActivitySeedsPlantsAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId,
		CancellationToken cancellationToken = default)
	{
		var supplyIdsGroupedByCategoryId = await _activitySupplyService.GetSupplyIdsGroupedByCategoryIdAsync(actionSupports, actionSupplies, cancellationToken);

		// With no Seed group, the result is empty and no adapter is called.
		if (supplyIdsGroupedByCategoryId.TryGetValue(SeedPlantCategory, out var seedPlantIds) is false)
		{
			return [];
		}

		return await ToActivitySeedsPlantsAsync(actionSupports, actionSupplies, seedPlantIds, userId, cancellationToken);
	}

	public async Task<IReadOnlyCollection<SeedPlantActivity>> ToActivitySeedsPlantsAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies,
		IReadOnlySet<Guid> seedPlantIds, Guid userId, CancellationToken cancellationToken = default)
	{
		var seedPlantData = await _seedPlantAdapter.GetSeedsPlantsCachedAsync(seedPlantIds, userId, cancellationToken: cancellationToken);

		// Units are fetched once per distinct unit id of the loaded seed/plant data.
		var supplyActivityUnitByUnitId = await _activitySupplyService.GetSupplyActivityUnitsAsync(seedPlantData.Select(a => a.UnitId).ToHashSet(), cancellationToken);

		var batchNumberCodesBySupplyId = await GetBatchNumberCodesGroupedBySeedPlantIdAsync(actionSupplies, seedPlantIds, userId, cancellationToken);

		var workedFieldsDetailBySupplyId = await GetWorkedFieldsBySeedPlantIdAsync(actionSupports, seedPlantIds, cancellationToken);

		// Built from all supplies, not only seed/plant ones; ToDictionary throws if the same
		// SupplyId appears twice.
		var pmgBySupplyId = actionSupplies.ToDictionary(a => a.SupplyId, a => a.Pmg);

		// Each lookup may miss. Pmg and Unit then take their defaults, and the two code and detail
		// lists become empty.
		return [.. seedPlantData.Select(seedPlant => new SeedPlantActivity
		{
			Id = seedPlant.Id,
			Name = seedPlant.Name,
			SupplyCode = seedPlant.SupplyCode,
			SupplyCategory = (int)SeedPlantCategory,
			Pmg = pmgBySupplyId.GetValueOrDefault(seedPlant.Id),
			ReferentialId = seedPlant.ReferentialId,
			ReferentialName = seedPlant.ReferentialName,
			VarietyId = seedPlant.VarietyId,
			FamilyName = seedPlant.FamilyName,
			Unit = supplyActivityUnitByUnitId.GetValueOrDefault(seedPlant.UnitId),
			BatchNumberCodes = batchNumberCodesBySupplyId.GetValueOrDefault(seedPlant.Id) ?? [],
			WorkedFieldDetails = workedFieldsDetailBySupplyId.GetValueOrDefault(seedPlant.Id) ?? [],
		})];
	}

	/// <summary>
	/// Keyed by Id, so duplicate Ids in the adapter result would make ToDictionary throw.
	/// </summary>
	public async Task<IReadOnlyDictionary<Guid, SeedPlant>> GetSeedsPlantsAsync(IReadOnlySet<Guid> seedPlantIds, CancellationToken cancellationToken = default)
	{
		var seedPlantData = await _seedPlantAdapter.GetSeedsPlantsAsync(seedPlantIds, cancellationToken);

		return seedPlantData.ToDictionary(f => f.Id);
	}

	public async Task<IReadOnlyCollection<BatchNumber>> GetBatchNumbersFromSeedsPlantsAsync(IEnumerable<SeedPlantActivity> seedPlantActivities, Guid farmGroupId, CancellationToken cancellationToken = default)
	{
		// One BatchNumber per code per activity. For example, activities holding codes [A, B] and
		// [C] yield three entries, all carrying the given farmGroupId.
		var batchNumbers = seedPlantActivities
			.SelectMany(seedPlant => seedPlant.BatchNumberCodes.Select(code => new BatchNumber { Code = code, FarmGroupId = farmGroupId, SupplyId = seedPlant.Id }))
			.ToArray();

		// Skips the adapter call when no activity has any code.
		if (batchNumbers.Length is 0)
		{
			return [];
		}

		return await _batchNumberAdapter.GetBatchNumberIdsAsync(batchNumbers, cancellationToken);
	}

	/// <summary>
	/// Only supports that reference at least one seed/plant id and have a non-null support with
	/// plots are kept. A null Support makes the comparison false.
	/// </summary>
	private async Task<IReadOnlyDictionary<Guid, List<WorkedFieldSeedPlantDetail>>> GetWorkedFieldsBySeedPlantIdAsync(IEnumerable<ActionSupportDTO> actionSupports, IReadOnlySet<Guid> seedPlantIds,
		CancellationToken cancellationToken = default)
	{
		// Récupération des parcelles pour lesquelles on a sélectionné des semences, plants
		var work = actionSupports
			.Where(actionSupport => actionSupport.ActionSupportSupplies.Any(actionSupportSupply => seedPlantIds.Contains(actionSupportSupply.SupplyId))
				&& actionSupport.Support?.Plots.Count > 0
			)
			.SelectMany(actionSupport => actionSupport.Support.Plots.Select(plot =>
			{
				// Every supply on the support is passed, so details for other supplies are grouped
				// too; callers only look up seed/plant ids. A missing WorkedSurface becomes 0,
				// which makes every dose 0.
				return GetWorkedFieldSeedPlantDetailsAsync(plot, actionSupport.ActionSupportSupplies, actionSupport.WorkedSurface.GetValueOrDefault(), cancellationToken);
			}));

		// Per-plot tasks run concurrently, and their detail arrays are flattened before grouping
		// by SupplyId.
		var workedFields = (await Task.WhenAll(work.ToArray())).SelectMany(wf => wf);
		return workedFields
			.GroupBy(wf => wf.SupplyId)
			.ToDictionary(g => g.Key, g => g.ToList())
			.AsReadOnly();
	}

	private async Task<WorkedFieldSeedPlantDetail[]> GetWorkedFieldSeedPlantDetailsAsync(PlotDTO plot, IEnumerable<ActionSupportSupplyDTO> actionSupportSupplies, decimal workedSurface, CancellationToken cancellationToken = default)
	{
		// Récupération de l'unité de la surface de la parcelle
		var plotSurfaceUnit = await _unitAdapter.GetUnitCachedAsync(plot.SurfaceUnitId, cancellationToken: cancellationToken);

		// An unknown unit gives a ratio of 0, so every dose for this plot becomes 0.
		var plotSurfaceUnitConversion = plotSurfaceUnit?.ReferenceUnitRatio ?? 0;

		// Dose is quantity times ratio divided by worked surface. For example, quantity 50, ratio
		// 2 and worked surface 4 give 25. A null quantity counts as 0 for the dose, but Quantity
		// keeps the null.
		return actionSupportSupplies
			.Select(actionSupportSupply => new WorkedFieldSeedPlantDetail
			{
				FieldId = plot.Id,
				Quantity = actionSupportSupply.Quantity,
				Dose = workedSurface != 0 ? (actionSupportSupply.Quantity ?? 0) * plotSurfaceUnitConversion / workedSurface : 0,
				SupportId = plot.SupportId,
				SupplyId = actionSupportSupply.SupplyId
			})
			.ToArray();
	}

	private async Task<IReadOnlyDictionary<Guid, List<string>>> GetBatchNumberCodesGroupedBySeedPlantIdAsync(IEnumerable<ActionSupplyDTO> actionSupplies, IReadOnlySet<Guid> seedPlantIds, Guid userId,
		CancellationToken cancellationToken)
	{
		// Mapping en room des numéros de lot
		var batchNumbers = actionSupplies
			.Where(actionSupply => seedPlantIds.Contains(actionSupply.SupplyId))
			.SelectMany(actionSupply => actionSupply.ActionSupplySupplyBatchNumbers, (s, bn) => new
			{
				bn.SupplyBatchNumberId,
				s.SupplyId
			})
			.ToArray();

		// Récupération des numéros de lots dans l'AC
		var batchNumberIds = batchNumbers.Select(bn => bn.SupplyBatchNumberId).ToHashSet();
		// Ids are passed as a set, so a batch number shared by several supplies is fetched once.
		var batchNumbersData = await _batchNumberAdapter.GetBatchNumbersCachedAsync(batchNumberIds, userId, cancellationToken: cancellationToken);

		// An inner join drops batch number ids absent from the fetched data. The cast to Guid?
		// lets the key match the data's Id type. Supplies left with no code are missing from the
		// result, and the caller replaces them with an empty list.
		return batchNumbers
			.Join(batchNumbersData, bn => (Guid?)bn.SupplyBatchNumberId, bnd => bnd.Id, (bn, bnd) => new
			{
				bn.SupplyId,
				bnd.Code
			})
			.GroupBy(x => x.SupplyId)
			.ToDictionary(g => g.Key, g => g.Select(x => x.Code).ToList())
			.AsReadOnly();
	}
}
