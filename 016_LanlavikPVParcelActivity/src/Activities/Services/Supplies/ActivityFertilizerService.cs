/*
 * Turns the supplies attached to action supports into fertilizer activity records. The public
 * entry either picks the fertilizer ids out of the supplies grouped by category or takes those ids
 * directly. It then loads the fertilizer data and the units named by that data. Next it builds
 * per-plot usage details for each fertilizer concurrently, and each usage detail scales a supply
 * quantity by the plot's surface unit ratio. A separate lookup returns the uncached fertilizers
 * keyed by id.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Adapters;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;
using System.Collections.ObjectModel;

namespace Lanlavik.PV.ParcelActivity.Activities.Services.Supplies
{
    internal sealed class ActivityFertilizerService : IActivityFertilizerService
    {
        private IActivitySupplyService _activitySupplyService;
        private IFertilizerAdapter _fertilizerAdapter;
        private IUnitAdapter _unitAdapter;
        /// <summary>
        /// Stamped as the SupplyCategory of every FertiActivity built here.
        /// </summary>
        private const SupplyCategories FertilizerCategory = SupplyCategories.Fertilizer;

        public ActivityFertilizerService(IActivitySupplyService activitySupplyService, IFertilizerAdapter fertilizerAdapter, IUnitAdapter unitAdapter)
        {
            _activitySupplyService = activitySupplyService;
            _fertilizerAdapter = fertilizerAdapter;
            _unitAdapter = unitAdapter;
        }

        /// <summary>
        /// Transforme les supplies en fertilizers
        /// </summary>
        public async Task<IReadOnlyCollection<FertiActivity>> ToActivityFertilizersAsync(IEnumerable<ActionSupportDTO> actionSupports, IEnumerable<ActionSupplyDTO> actionSupplies, Guid userId, CancellationToken cancellationToken = default)
        {
            // on essaye de trouver des supplies de type fertilisant
            var suppliesByCategories = await _activitySupplyService.GetSupplyIdsGroupedByCategoryIdAsync(actionSupports, actionSupplies, cancellationToken);
            // When no supply falls in the fertilizer category, an empty array is returned and no
            // adapter is called.
            if (!suppliesByCategories.TryGetValue(SupplyCategories.Fertilizer, out var fertilizerIds))
                return Array.Empty<FertiActivity>();

            // on construit nos dtos
            return await ToActivityFertilizersAsync(actionSupports, fertilizerIds.ToHashSet(), userId, cancellationToken);
        }

        /// <summary>
        /// Transforme les supplies fertilizers en fertilizers
        /// </summary>
        public async Task<IReadOnlyCollection<FertiActivity>> ToActivityFertilizersAsync(IEnumerable<ActionSupportDTO> actionSupports, IReadOnlySet<Guid> fertilizerIds, Guid userId, CancellationToken cancellationToken = default)
        {
            // On recupere les fertis (a cache) et sa traduction pour les nom de familles
            var fertilizerData = await _fertilizerAdapter.GetFertilizersCachedAsync(fertilizerIds, userId, null, cancellationToken);
            // On recupere les nom des unites comme les features
            var supplyActivityUnitByUnitId = await _activitySupplyService.GetSupplyActivityUnitsAsync(fertilizerData.Select(a => a.UnitId).ToHashSet(), cancellationToken);
            // On recupere les sola fields 
            var workedFieldsGroupedByFertilizerId = await GetWorkedFieldsByFertilizerIdsAsync(actionSupports, fertilizerData.ToDictionary(fertilizer => fertilizer.Id, fertilizer => (FertilizerKinds)fertilizer.FertilizerKind.GetValueOrDefault()).AsReadOnly(), cancellationToken);
            // Select is lazy, so this projection runs only when AddRange enumerates it below. A
            // null FertilizerKind becomes the default enum value. A missing unit gives a null
            // Unit. A fertilizer without worked fields gets a new empty list.
            var fertis = fertilizerData.Select(fertilizer => new FertiActivity
            {
                Id = fertilizer.Id,
                Name = fertilizer.Name,
                SupplyCategory = (int)FertilizerCategory,
                ReferentialId = fertilizer.ReferentialId,
                ReferentialName = fertilizer.ReferentialName,
                FamilyName = fertilizer.FamilyName,
                FertilizerKindId = (int)(FertilizerKinds)fertilizer.FertilizerKind.GetValueOrDefault(),
                Unit = supplyActivityUnitByUnitId.GetValueOrDefault(fertilizer.UnitId),
                WorkedFieldDetails = workedFieldsGroupedByFertilizerId.GetValueOrDefault(fertilizer.Id, new()),
            });

            // On en fait une list indexée pour manipulation
            List<FertiActivity> fertilizers = new();
            // Enumerating once here materialises each FertiActivity, so the returned collection
            // does not rerun the projection on each read.
            fertilizers.AddRange(fertis);
            return fertilizers.AsReadOnly();
        }

        /// <summary>
        /// Unlike the cached call used above, this reads fertilizers without the user id. Ids must
        /// come back unique, because ToDictionary throws on a repeated key.
        /// </summary>
        public async Task<IReadOnlyDictionary<Guid, Fertilizer>> GetFertilizersAsync(IReadOnlySet<Guid> fertilizerIds, CancellationToken cancellationToken = default)
        {

            var fertilizers = await _fertilizerAdapter.GetFertilizersAsync(fertilizerIds, cancellationToken);
            return fertilizers.ToDictionary(f => f.Id);
        }

        private async Task<ReadOnlyDictionary<Guid, List<WorkedFieldFertilizerDetail>>> GetWorkedFieldsByFertilizerIdsAsync(IEnumerable<ActionSupportDTO> actionSupports, ReadOnlyDictionary<Guid, FertilizerKinds> fertilizerIdWithKindDico, CancellationToken cancellationToken = default)
        {
            // The keys of the kind map double as the set of fertilizer ids that a support must
            // reference to be included.
            var fertilizerIds = fertilizerIdWithKindDico.Keys;

            // A support qualifies only if it uses at least one fertilizer and has plots. A null
            // Support makes the lifted comparison false, so it is skipped. One task starts per
            // (support, plot) pair, and WhenAll awaits them together. Their arrays are flattened
            // and grouped by SupplyId. Every supply on a qualifying support yields a detail, so
            // non-fertilizer supplies also get keys, but the caller reads only fertilizer ids.
            return (await Task.WhenAll(actionSupports
                .Where(actionSupport => actionSupport.ActionSupportSupplies.Any(actionSupportSupply => fertilizerIds.Contains(actionSupportSupply.SupplyId)) && actionSupport.Support?.Plots.Count > 0)
                .SelectMany(actionSupport => actionSupport.Support.Plots, (actionSupport, plot) => GetWorkedFieldFertilizerDetailsAsync(plot, actionSupport.ActionSupportSupplies, actionSupport.WorkedSurface.GetValueOrDefault(), fertilizerIdWithKindDico, cancellationToken))))
                .SelectMany(wf => wf)
                .GroupBy(wf => wf.SupplyId)
                .ToDictionary(g => g.Key, g => g.ToList())
                .AsReadOnly();
        }

        /// <summary>
        /// Produces one detail per supply on the support for a single plot. A missing WorkedSurface
        /// arrives here as 0.
        /// </summary>
        private async Task<WorkedFieldFertilizerDetail[]> GetWorkedFieldFertilizerDetailsAsync(PlotDTO plot, IEnumerable<ActionSupportSupplyDTO> actionSupportSupplies, decimal workedSurface, ReadOnlyDictionary<Guid, FertilizerKinds> fertilizerIdWithKindDico, CancellationToken cancellationToken = default)
        {
            // A unit that cannot be found gives a ratio of 0, which makes every dose on this plot
            // 0.
            var plotSurfaceUnitConversion = (await _unitAdapter.GetUnitCachedAsync(plot.SurfaceUnitId, null, cancellationToken))?.ReferenceUnitRatio ?? 0;

            return actionSupportSupplies.Select(actionSupportSupply =>
            {
                // Dose is quantity times the plot unit ratio divided by worked surface. For
                // example, quantity 50, ratio 2 and surface 4 give 25. A zero surface yields 0
                // instead of dividing by zero, and a null quantity counts as 0.
                var fertilizerUse = new WorkedFieldFertilizerDetail
                {
                    FieldId = plot.Id,
                    Quantity = actionSupportSupply.Quantity,
                    Dose = workedSurface == 0 ? 0 : actionSupportSupply.Quantity.GetValueOrDefault() * plotSurfaceUnitConversion / workedSurface,
                    SupportId = plot.SupportId,
                    FertilizerEquivalenceCoeffN = actionSupportSupply.FertilizerEquivalenceCoeffN,
                    FertilizerEquivalenceCoeffP = actionSupportSupply.FertilizerEquivalenceCoeffP,
                    FertilizerEquivalenceCoeffK = actionSupportSupply.FertilizerEquivalenceCoeffK,
                    FertilizerEquivalenceCoeffMG = actionSupportSupply.FertilizerEquivalenceCoeffMG,
                    AutumnAppCoeffUse = actionSupportSupply.AutumnAppCoeffUse,
                    IntakeDoseBeforeWinterN = actionSupportSupply.IntakeDoseBeforeWinterN,
                    SupplyId = actionSupportSupply.SupplyId
                };

                // The nutrient doses are copied only for supplies whose kind is known and is
                // Mineral or Organic. Any other supply keeps N, P2O5, K2O, CAO, MGO and SO3 unset.
                if (fertilizerIdWithKindDico.TryGetValue(actionSupportSupply.SupplyId, out var kind))
                    switch (kind)
                    {
                        // Mineral kinds take the ActionMineral dose fields.
                        case FertilizerKinds.Mineral:
                            fertilizerUse.N = actionSupportSupply.ActionMineralIntakeDoseN;
                            fertilizerUse.P2O5 = actionSupportSupply.ActionMineralIntakeDoseP;
                            fertilizerUse.K2O = actionSupportSupply.ActionMineralIntakeDoseK;
                            fertilizerUse.CAO = actionSupportSupply.ActionMineralIntakeDoseCa;
                            fertilizerUse.MGO = actionSupportSupply.ActionMineralIntakeDoseMG;
                            fertilizerUse.SO3 = actionSupportSupply.ActionMineralIntakeDoseS;
                            break;
                        // Organic kinds take the matching ActionOrganic dose fields.
                        case FertilizerKinds.Organic:
                            fertilizerUse.N = actionSupportSupply.ActionOrganicIntakeDoseN;
                            fertilizerUse.P2O5 = actionSupportSupply.ActionOrganicIntakeDoseP;
                            fertilizerUse.K2O = actionSupportSupply.ActionOrganicIntakeDoseK;
                            fertilizerUse.CAO = actionSupportSupply.ActionOrganicIntakeDoseCa;
                            fertilizerUse.MGO = actionSupportSupply.ActionOrganicIntakeDoseMG;
                            fertilizerUse.SO3 = actionSupportSupply.ActionOrganicIntakeDoseS;
                            break;
                    }

                return fertilizerUse;
            }).ToArray();
        }
    }
}
