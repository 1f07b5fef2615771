/*
 * Builds activity business objects from an action DTO for one user. ToActivityCoreAsync returns
 * only the base fields. ToActivityAsync starts the same base build, groups the action's supply ids
 * by category, and runs the per-category supply mappers concurrently before adding harvested
 * movements, equipments, farm labors and contractors. The base build reads operation, unit and
 * translation data through the adapters, and rescales duration and drench volume by the share of
 * worked surface that lies on supports with plots. The class keeps no state of its own between
 * calls beyond the injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Services;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.ParcelActivity.Adapters;

namespace Lanlavik.PV.ParcelActivity.Activities.Services
{
    /// <summary>
    /// Turns an action DTO into an activity by delegating each part (supplies, movements,
    /// equipments, thirds) to its own injected service and filling the shared base fields itself.
    /// </summary>
    internal sealed class ActivityMapperService(
        IActivitySupplyService activitySupplyService,
        IActivityHarvestedMovementService activityHarvestedMovementService,
        IOperationAdapter operationAdapter,
        IUnitAdapter unitAdapter,
        ITranslationAdapter translationAdapter,
        IActivityOtherSupplyService activityOtherSupplyService,
        IActivityFertilizerService activityFertilizerService,
        IActivitySeedPlantService activitySeedPlantService,
        IActivityPhytoService activityPhytoService,
        IActivityThirdService activityThirdService,
        IActivityEquipmentService activityEquipmentService) : IActivityMapperService
    {
        /// <summary>
        /// Returns the full activity: the base fields plus every supply, movement, equipment and
        /// third-party list, each list built from the action's supports.
        /// </summary>
        public async Task<BusinessEntities.Activity> ToActivityAsync(
            ActionDTO action,
            Guid userId,
            CancellationToken cancellationToken = default)
        {
            // The base build is started but not awaited, so it can progress while the supplies are
            // grouped and the category mappers run; it is awaited before any list is attached to
            // it.
            var activityBaseTask = GetActivityBaseAsync<BusinessEntities.Activity>(action, userId, cancellationToken);

            IReadOnlyDictionary<SupplyCategories, HashSet<Guid>> supplyIdsByCategoryId =
                await activitySupplyService.GetSupplyIdsGroupedByCategoryIdAsync(action.ActionSupports, action.ActionSupplies, cancellationToken);

            // A category with no grouped ids gets an already completed empty task, so the awaits
            // below need no branching. All four category tasks are started before any of them is
            // awaited.
            var getPhytoActivitiesTask = supplyIdsByCategoryId.TryGetValue(SupplyCategories.Phyto, out var phytoSupplyIds)
                ? activityPhytoService.ToActivityPhytosAsync(
                    action.ActionSupports, action.ActionSupplies, phytoSupplyIds, userId, cancellationToken)
                : Task.FromResult<IReadOnlyCollection<PhytoActivity>>([]);

            var getOtherSuppliesTask = supplyIdsByCategoryId.TryGetValue(SupplyCategories.Other, out var otherSupplyIds)
                ? activityOtherSupplyService.ToActivityOtherSuppliesAsync(
                    action.ActionSupports, otherSupplyIds, userId, cancellationToken)
                : Task.FromResult<IReadOnlyCollection<OtherSupplyActivity>>([]);

            var getFertilizerTask = supplyIdsByCategoryId.TryGetValue(
                SupplyCategories.Fertilizer, out var fertilizerSupplyIds)
                ? activityFertilizerService.ToActivityFertilizersAsync(
                    action.ActionSupports, fertilizerSupplyIds, userId, cancellationToken)
                : Task.FromResult<IReadOnlyCollection<FertiActivity>>([]);

            var getSeedPlantActivitiesTask = supplyIdsByCategoryId.TryGetValue(
                SupplyCategories.Seed, out var seedPlantSupplyIds)
                ? activitySeedPlantService.ToActivitySeedsPlantsAsync(
                    action.ActionSupports, action.ActionSupplies, seedPlantSupplyIds, userId, cancellationToken)
                : Task.FromResult<IReadOnlyCollection<SeedPlantActivity>>([]);

            // The category results are awaited in a fixed order and assigned to the finished base
            // object, though the tasks may complete in any order.
            var activity = await activityBaseTask;

            activity.Phytos = (await getPhytoActivitiesTask).ToList();

            activity.OtherSupplies = (await getOtherSuppliesTask).ToList();

            activity.Fertilizers = (await getFertilizerTask).ToList();

            activity.SeedPlants = (await getSeedPlantActivitiesTask).ToList();

            // Harvested movements, equipments and thirds come from all supports rather than from
            // supply categories, and they run one after another once the concurrent part is done.
            activity.HarvestedMovements = (
                await activityHarvestedMovementService.ToHarvestedMovementsAsync(action.ActionSupports, cancellationToken)).ToList();

            // The equipments of every support are flattened into one array before mapping, so
            // equipments are not grouped by support.
            activity.Equipments = activityEquipmentService.ToActivityEquipments(
                [.. action.ActionSupports.SelectMany(actionSupport => actionSupport.ActionSupportEquipments)]);

            // The thirds are flattened once, and the same array feeds both calls below, which are
            // awaited in turn.
            var activityThirds = action.ActionSupports
                .SelectMany(asup => asup.ActionSupportThirds).ToArray();

            activity.FarmLabors = await activityThirdService.GetFarmLaborsAsync(
                activityThirds, userId, cancellationToken);

            activity.AgriculturalContractors = await activityThirdService.GetAgriculturalContractorsAsync(
                activityThirds, userId, cancellationToken);

            return activity;
        }

        /// <summary>
        /// Returns only the base fields, with no supply, movement, equipment or third-party lists.
        /// </summary>
        public Task<ActivityCore> ToActivityCoreAsync(
            ActionDTO action,
            Guid userId,
            CancellationToken cancellationToken = default)
        {
            return GetActivityBaseAsync<ActivityCore>(action, userId, cancellationToken);
        }

        /// <summary>
        /// Fills the fields shared by both activity shapes; the new() constraint lets one
        /// initializer serve both ActivityCore and Activity.
        /// </summary>
        private async Task<TActivity> GetActivityBaseAsync<TActivity>(
            ActionDTO action,
            Guid userId,
            CancellationToken cancellationToken = default
            ) where TActivity : ActivityCore, new()
        {
            // For supports with worked surfaces 3 (with plots) and 1 (without plots), the ratio is
            // 3 / 4 = 0.75.
            var workedSurfaceRatio = GetWorkedSurfaceRatio(action.ActionSupports);

            // A null date stays null, and otherwise the start or finish time is added as minutes
            // (StartTime 90 gives 01:30). Duration 60 at ratio 0.75 becomes 45; the cast to int?
            // drops any fraction, and a null duration stays null. SourceCode is 1 when
            // IsBellatroPreco is true or null and 0 only when it is false. Weather is always
            // created, with Guid.Empty as its Id when ActionWeather is null. Each plot becomes its
            // own field and carries its support's whole worked surface, which is not split between
            // plots.
            var activity = new TActivity
            {
                Id = action.Id,
                OperationId = action.OperationId,
                HarvestYearId = action.HarvestYearId,
                FarmGroupId = action.FarmGroupId ?? Guid.Empty,
                MotivationId = action.MotivationId,
                MotivationComment = action.MotivationComment,
                StartingDate = action.StartingDate?.AddMinutes(action.StartTime ?? 0),
                EndingDate = action.EndingDate?.AddMinutes(action.FinishTime ?? 0),
                Duration = (int?)(action.Duration * workedSurfaceRatio),
                Status = (int)action.ActionStatusId,
                Comment = action.Comment,
                DrenchVolume = action.DrenchVolume,
                SourceCode = action.IsBellatroPreco != false ? 1 : 0,
                IncorporationModeId = action.BurryingModeId,
                IncorporationDelayId = action.BurryingDelayId,
                Weather = new ActivityWeather
                {
                    Id = action.ActionWeather?.WeatherId ?? Guid.Empty,
                    Temperature = action.ActionWeather?.Temperature,
                    Hygrometry = action.ActionWeather?.Hygrometry,
                    ThreeDaysPrecipitation = action.ActionWeather?.ThreeDaysPrecipitation,
                    WindSpeed = action.ActionWeather?.WindSpeed,
                    WindDirection = action.ActionWeather?.WindDirection,
                    Weather = action.ActionWeather?.WeatherKindId,
                    WeatherName = await translationAdapter.GetTranslationCachedAsync(
                        action.ActionWeather?.WeatherKind?.ResourceId, userId, cancellationToken: cancellationToken)
                },
                Fields = action.ActionSupports
                    .Where(actionSupport => actionSupport.Support?.Plots.Count > 0)
                    .SelectMany(
                        actionSupport => actionSupport.Support.Plots,
                        (actionSupport, plot) => new WorkedField
                        {
                            Id = plot.Id,
                            Name = plot.Name,
                            WorkedSurface = actionSupport.WorkedSurface,
                            GrowthStage = actionSupport.GrowthStage == null
                                ? null
                                : new BusinessEntities.GrowthStage
                                {
                                    Id = actionSupport.GrowthStage.Id,
                                    Name = actionSupport.GrowthStage.Name
                                }
                        })
                    .ToList()
            };

            // The operation is read after the initializer; when none is found, the four operation
            // fields keep their defaults.
            var operation = await operationAdapter.GetOperationCachedAsync(
                action.OperationId, userId, cancellationToken: cancellationToken);
            if (operation != null)
            {
                activity.OperationSupportKindId = operation.SupportKindId;
                activity.OperationKindId = operation.KindId;
                activity.OperationKindName = operation.KindName;
                activity.OperationReferenceName = operation.ReferenceName;
            }

            // The surface lookup runs only when a non-zero drench volume was given; a null or zero
            // volume, or a surface sum of 0, leaves DrenchVolume as copied from the action.
            var workedSurfaceForDrenchVolume = action.DrenchVolume.GetValueOrDefault() != 0
                ? await GetWorkedSurfaceForDrenchVolumeAsync(action.ActionSupports, cancellationToken) : 0;
            if (workedSurfaceForDrenchVolume != 0)
            {
                // A volume of 200 at ratio 0.75 over a reference surface of 1.5 becomes 200 * 0.75
                // / 1.5 = 100.
                activity.DrenchVolume = activity.DrenchVolume * workedSurfaceRatio / workedSurfaceForDrenchVolume;
            }

            return activity;
        }

        /// <summary>
        /// Sums the worked surfaces of all plots converted by their unit's reference ratio; each
        /// plot adds its support's full worked surface, so a support with two plots is counted
        /// twice.
        /// </summary>
        private async Task<decimal> GetWorkedSurfaceForDrenchVolumeAsync(
            IEnumerable<ActionSupportDTO> actionSupports,
            CancellationToken cancellationToken = default)
        {
            // Collecting distinct unit ids into a set means each unit is requested once, however
            // many plots share it.
            var surfaceUnitIds = actionSupports
                .Where(asup => asup.Support?.Plots.Count > 0)
                .SelectMany(asup => asup.Support.Plots)
                .Select(plot => plot.SurfaceUnitId)
                .ToHashSet();

            var surfaceUnits = await unitAdapter.GetUnitsCachedAsync(surfaceUnitIds, cancellationToken: cancellationToken);

            return actionSupports
                .Where(actionSupport => actionSupport.Support?.Plots.Count > 0)
                .SelectMany(
                    actionSupport => actionSupport.Support.Plots,
                    (actionSupport, plot) =>
                    {
                        // A null worked surface counts as 0.
                        var workedSurface = actionSupport.WorkedSurface ?? 0;
                        // A plot whose unit was not returned gets the default ratio of 0, and the
                        // filter below drops it from the sum.
                        var referenceUnitRatio = surfaceUnits
                            .Where(u => u.Id == plot.SurfaceUnitId)
                            .Select(u => u.ReferenceUnitRatio)
                            .FirstOrDefault();

                        return (workedSurface, referenceUnitRatio);
                    })
                .Where(x => x.referenceUnitRatio > 0)
                .GroupBy(x => x.referenceUnitRatio)
                .Select(g =>
                {
                    // Surfaces are summed per unit ratio and divided by that ratio. For example,
                    // plots of 4 and 6 at ratio 100 give 10 / 100 = 0.1. The groups' results are
                    // summed, and the result is 0 when no plot has a positive ratio.
                    var totalWorkedSurfaceForRatio = g.Sum(x => x.workedSurface);
                    return totalWorkedSurfaceForRatio / g.Key;
                })
                .Sum();
        }

        /// <summary>
        /// Returns the share of total worked surface that lies on supports having at least one
        /// plot; supports without plots add to the denominator only.
        /// </summary>
        private static decimal GetWorkedSurfaceRatio(IEnumerable<ActionSupportDTO> actionSupportEntities)
        {
            var (totalWorkedSurface, totalSupportSurface) = actionSupportEntities.Aggregate(
                (Accumulator: decimal.Zero, TotalSupportSurface: decimal.Zero),
                (acc, asup) =>
                {
                    // Accumulator sums worked surfaces on supports with plots, and
                    // TotalSupportSurface sums them over every support, with nulls counted as 0.
                    return (
                        acc.Accumulator + (asup.Support?.Plots.Count > 0 ? asup.WorkedSurface.GetValueOrDefault() : 0),
                        acc.TotalSupportSurface + asup.WorkedSurface.GetValueOrDefault());
                });

            // With no supports or no positive total the ratio is 0, which makes a non-null
            // duration 0 and zeroes a drench volume that does get rescaled.
            return totalSupportSurface > 0 ? totalWorkedSurface / totalSupportSurface : 0;
        }
    }
}
