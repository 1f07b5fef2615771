/*
 * Gathers supply and unit data for activities from two adapters. One method collects the distinct
 * supply IDs named by action supports and action supplies, looks up each one's category and groups
 * the IDs by category. The other builds a read-only map from unit ID to unit, with the kind parsed
 * from the unit family name.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;

internal sealed class ActivitySupplyService : IActivitySupplyService
{
	private readonly ISupplyAdapter _supplyAdapter;
	private readonly IUnitAdapter _unitAdapter;

	public ActivitySupplyService(ISupplyAdapter supplyAdapter, IUnitAdapter unitAdapter)
	{
		_supplyAdapter = supplyAdapter;
		_unitAdapter = unitAdapter;
	}

	public async Task<IReadOnlyDictionary<SupplyCategories, HashSet<Guid>>> GetSupplyIdsGroupedByCategoryIdAsync(
		IEnumerable<ActionSupportDTO> actionSupports,
		IEnumerable<ActionSupplyDTO> actionSupplies,
		CancellationToken cancellationToken = default)
	{
		// Extract SupplyIds from supports (through ActionSupportSupply)
		HashSet<Guid> actionSupportSupplyIds = actionSupports
			.SelectMany(actionSupport => actionSupport.ActionSupportSupplies)
			.Select(actionSupportSupply => actionSupportSupply.SupplyId)
			.ToHashSet();

		// Extract SupplyIds directly from supplies
		HashSet<Guid> actionSupplyIds = actionSupplies
			.Select(actionSupply => actionSupply.SupplyId)
			.ToHashSet();

		// Union: Combine all unique supply IDs
		HashSet<Guid> allSupplyIds = new(actionSupportSupplyIds);
		// An ID listed both under a support and directly is kept once, so its category is looked
		// up only once.
		allSupplyIds.UnionWith(actionSupplyIds);

		// Resolve category for each supply
		Task<(Guid SupplyId, SupplyCategories SupplyCategoryId)>[] categoryResolutionTasks = allSupplyIds
			.Where(supplyId => !GuidHelper.IsNullOrEmpty(supplyId))
			.Select(async supplyId =>
			(
				SupplyId: supplyId,
				SupplyCategoryId: await _supplyAdapter.GetSupplyCategoryIdCachedAsync(
					supplyId,
					cancellationToken: cancellationToken)
			))
			.ToArray();

		// All lookups run at the same time. IDs that GuidHelper treats as null or empty are
		// dropped before lookup, so they never appear in the grouped result.
		var categorizedSupplies = await Task.WhenAll(categoryResolutionTasks);

		// Group by category
		Dictionary<SupplyCategories, HashSet<Guid>> result = categorizedSupplies
			.GroupBy(sc => sc.SupplyCategoryId)
			.ToDictionary(
				g => g.Key,
				g => g.Select(x => x.SupplyId).ToHashSet());

		return result.AsReadOnly();
	}

	public async Task<IReadOnlyDictionary<Guid, SupplyActivityUnit>> GetSupplyActivityUnitsAsync(
		IReadOnlySet<Guid> unitIds,
		CancellationToken cancellationToken = default)
	{
		IEnumerable<Adapters.Entities.Unit> units = await _unitAdapter.GetUnitsCachedAsync(unitIds, cancellationToken: cancellationToken);

		// Enum.Parse ignores case differences but throws on a family name that matches no
		// UnitKinds value, and a repeated unit Id would make ToDictionary throw.
		return units
			.ToDictionary(
				u => u.Id,
				u => new SupplyActivityUnit
				{
					Id = u.Id,
					Symbol = u.Symbol,
					UnitKind = Enum.Parse<UnitKinds>(u.UnitFamily, true),
					Conversion = u.ReferenceUnitRatio
				})
			.AsReadOnly();
	}
}
