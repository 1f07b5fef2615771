/*
 * Completes an incoming Activity by filling in derived values and checking referenced ids. It
 * first recomputes supply doses and quantities from each field's worked surface, then runs a fixed
 * chain of lookups: harvest year, support ids, farm group, motivation, operation, the four supply
 * kinds, batch numbers and harvest movements. Each step receives the activity returned by the
 * previous one. A failing step adds its errors and leaves the activity as it was, so every later
 * step still runs and all errors are reported together. The passed activity and its child objects
 * are changed in place.
 */
using Lanlavik.Data;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Services.Supplies;
using Lanlavik.PV.ParcelActivity.Adapters;
using Lanlavik.PV.ParcelActivity.Adapters.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities;

internal sealed class ActivityDataCompleter : IActivityDataCompleter
{
    private readonly IActivityDataAccess _activityDataAccess;
    private readonly IFieldDataAccess _fieldDataAccess;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IMotivationAdapter _motivationAdapter;
    private readonly IOperationAdapter _operationAdapter;
    private readonly IActivityPhytoService _activityPhytoService;
    private readonly IActivityOtherSupplyService _activityOtherSupplyService;
    private readonly IActivityFertilizerService _activityFertilizerService;
    private readonly IActivitySeedPlantService _activitySeedPlantService;
    private readonly IActivityRepository _activityRepository;

    public ActivityDataCompleter(
        IActivityDataAccess activityDataAccess,
        IFieldDataAccess fieldDataAccess,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IMotivationAdapter motivationAdapter,
        IOperationAdapter operationAdapter,
        IActivityPhytoService activityPhytoService,
        IActivityOtherSupplyService activityOtherSupplyService,
        IActivityFertilizerService activityFertilizerService,
        IActivitySeedPlantService activitySeedPlantService,
        IActivityRepository activityRepository)
    {
        _activityDataAccess = activityDataAccess;
        _fieldDataAccess = fieldDataAccess;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _motivationAdapter = motivationAdapter;
        _operationAdapter = operationAdapter;
        _activityPhytoService = activityPhytoService;
        _activityOtherSupplyService = activityOtherSupplyService;
        _activityFertilizerService = activityFertilizerService;
        _activitySeedPlantService = activitySeedPlantService;
        _activityRepository = activityRepository;
    }

    /// <summary>
    /// Order matters: GetFarmDataAsync sets FarmGroupId, which GetBatchNumberDataAsync later passes
    /// to the seed plant service, and the sanitizing step runs before any lookup. Warnings are
    /// collected only from the motivation and phyto steps. If any step fails, the warnings are
    /// discarded with the activity.
    /// </summary>
    public async Task<Result<Activity>> GetMissingDatasAsync(Activity activity)
    {
        List<Error> errors = [];
        List<Warning> warnings = [];

        // Runs first and returns no Result, so it cannot add errors. Duplicate ids in Fields make
        // its ToDictionary call throw instead.
        SanitizeSuppliesDoseAndQuantity(activity);

        // Reads only the first field, so Fields must hold at least one entry.
        var harvestYearIdResult = GetHarvestYearId(activity);
        activity = IsSuccess(activity, errors, harvestYearIdResult);

        var supportMapResult = GetSupportIds(activity);
        activity = IsSuccess(activity, errors, supportMapResult);

        // On failure FarmGroupId keeps its incoming value, and the batch number step below still
        // runs with that value.
        var authorizedFarmsResult = await GetFarmDataAsync(activity);
        activity = IsSuccess(activity, errors, authorizedFarmsResult);

        // Handled inline rather than through IsSuccess, because IsSuccess would drop the warning
        // that marks an unknown motivation.
        var motivationResult = await GetMotivationDataAsync(activity);
        if (motivationResult.IsError)
        {
            errors.AddRange(motivationResult.Errors);
        }
        else
        {
            activity = motivationResult.Value;
            if (motivationResult.Warnings?.Count > 0)
            {
                warnings.AddRange(motivationResult.Warnings);
            }
        }

        var operationResult = await GetOperationDataAsync(activity);
        activity = IsSuccess(activity, errors, operationResult);

        // Handled inline for the same reason: unknown target codes and treatment kinds are
        // reported only as warnings.
        var phytoResult = await GetPhytoDataAsync(activity);
        if (phytoResult.IsError)
        {
            errors.AddRange(phytoResult.Errors);
        }
        else
        {
            activity = phytoResult.Value;
            if (phytoResult.Warnings?.Count > 0)
            {
                warnings.AddRange(phytoResult.Warnings);
            }
        }

        var seedPlantResult = await GetSeedPlantDataAsync(activity);
        activity = IsSuccess(activity, errors, seedPlantResult);

        var otherSupplyResult = await GetOtherSupplyDataAsync(activity);
        activity = IsSuccess(activity, errors, otherSupplyResult);

        var fertilizerResult = await GetFertilizerDataAsync(activity);
        activity = IsSuccess(activity, errors, fertilizerResult);

        var batchNumberResult = await GetBatchNumberDataAsync(activity);
        activity = IsSuccess(activity, errors, batchNumberResult);

        var harvestMovementsResult = await GetHarvestMovementsDataAsync(activity);
        activity = IsSuccess(activity, errors, harvestMovementsResult);

        // Returning the list relies on an implicit conversion to an error Result; no partially
        // completed activity is returned.
        if (errors.Count > 0)
        {
            return errors;
        }

        return Result.Success(activity, warnings);
    }

    /// <summary>
    /// Merges one step's result. On error it appends the errors and returns the previous activity;
    /// on success it returns result.Value. Any warnings carried by the result are ignored here.
    /// </summary>
    private static Activity IsSuccess(Activity activity, List<Error> errors, Result<Activity> result)
    {
        if (result.IsError)
        {
            errors.AddRange(result.Errors);
        }
        else
        {
            activity = result.Value;
        }
        return activity;
    }

    internal Result<Activity> GetHarvestYearId(Activity activity)
    {
        // For example, if the first field's id maps to a harvest year id, that id is copied onto
        // the activity; the other fields are not consulted.
        var harvestYearId = _fieldDataAccess.GetHarvestYearIdFromFieldId(activity.Fields[0].Id);

        if (GuidHelper.IsNullOrEmpty(harvestYearId))
        {
            // A missing harvest year is a conflict that names the first field's id.
            return Error.Conflict(
                "ACTIVITY_FIELD_HARVESTYEAR_ID_MISSING", 
                $"Field with id {activity.Fields[0].Id} doesn't have a Harvest Year");
        }

        activity.HarvestYearId = harvestYearId;
        return activity;
    }

    internal Result<Activity> GetSupportIds(Activity activity)
    {
        // Builds one map from field id to support id for all fields. Fields missing from the map
        // keep their current SupportId.
        Result<Dictionary<Guid, Guid>> supportMap = _fieldDataAccess.GetSupportIdsFromFields(activity.Fields.Select(x => x.Id).ToList());
        
        // ActivityFields and ActivityFields.FieldDetails
        foreach (var item in activity.Fields)
        {
            if (supportMap.Value.TryGetValue(item.Id, out var supportId))
            {
                item.SupportId = supportId;
            }
        }

        // ActivityPhytos
        SetSupportIds(activity.Phytos, supportMap.Value);

        // ActivitySeedPlants
        SetSupportIds(activity.SeedPlants, supportMap.Value);

        // ActivityOtherSupplies
        SetSupportIds(activity.OtherSupplies, supportMap.Value);

        // ActivityFertilizers
        SetSupportIds(activity.Fertilizers, supportMap.Value);

        return activity;
    }

    /// <summary>
    /// Shared by the four supply kinds. Supplies whose WorkedFieldDetails is null or empty are
    /// skipped, and so are null details. A detail whose FieldId is {F1} with map {F1: S1} gets
    /// SupportId S1; a detail with an unknown FieldId is left unchanged.
    /// </summary>
    internal static void SetSupportIds<TDetail>(IEnumerable<SupplyActivity<TDetail>>? activities, Dictionary<Guid, Guid> supportMap)
        where TDetail : IWorkedFieldSupplyDetail
    {
        if (activities is not null)
        {
            foreach (var item in activities.Where(a => a.WorkedFieldDetails?.Count > 0))
            {
                foreach (var detail in item.WorkedFieldDetails!)
                {
                    if (detail is not null && supportMap.TryGetValue(detail.FieldId, out var support))
                    {
                        detail.SupportId = support;
                    }
                }
            }
        }
    }

    internal async Task<Result<Activity>> GetPhytoDataAsync(Activity activity, CancellationToken cancellationToken = default)
    {
        // An activity without phytos passes through unchanged with no warnings.
        if (activity.Phytos is null || activity.Phytos.Count == 0)
        {
            return activity;
        }

        List<Error> errors = [];
        List<Warning> warnings = [];
        // ToHashSet removes repeated phyto ids, so the service is called once for all distinct
        // ids.
        var hashSetPhytos = await _activityPhytoService.GetPhytosAsync(activity.Phytos.Select(sp => sp.Id).ToHashSet(), cancellationToken);

        foreach (var phyto in activity.Phytos)
        {
            // Each unknown id adds its own error, and the loop keeps going so that every bad id is
            // reported.
            if (!hashSetPhytos.ContainsKey(phyto.Id))
            {
                errors.Add(Error.Conflict(
                    "ACTIVITY_PHYTO_ID_INCORRECT", 
                    $"Phyto with id {phyto.Id} does not exist"));
            }

            // The target is looked up by its code one phyto at a time. If the code resolves,
            // Target.Id is replaced; if not, only a warning is added and Target.Id stays as sent.
            if (phyto.Target is not null && !string.IsNullOrEmpty(phyto.Target.EDICode))
            {
                var targetId = _activityDataAccess.GetTargetIdFromTargetCode(phyto.Target.EDICode);
                if (!GuidHelper.IsNullOrEmpty(targetId))
                {
                    phyto.Target.Id = targetId;
                }
                else
                {
                    warnings.Add(Warning.Create("ACTIVITY_TARGET_CODE_INCORRECT", "The specified optional parameter with code : " + phyto.Target.EDICode + " does not exist"));
                }
            }

            // Checked only when a treatment kind id is present; an unknown id adds a warning but
            // is not cleared.
            if (phyto.TreatmentKind is not null
                && !GuidHelper.IsNullOrEmpty(phyto.TreatmentKind.Id)
                && !_activityDataAccess.DoTreatmentKindIdExist(phyto.TreatmentKind.Id))
            {
                warnings.Add(Warning.Create("ACTIVITY_TREATMENT_KIND_ID_INCORRECT",
                    $"The specified optional parameter with code : {phyto.TreatmentKind.Id} does not exist"));
            }
        }
        // Any error discards the warnings gathered in this step.
        if (errors.Count > 0)
        {
            return errors;
        }
        return Result.Success(activity, warnings);
    }

    internal async Task<Result<Activity>> GetFarmDataAsync(Activity activity)
    {
        // Farm ids come from the activity's fields; the authorized farm list is then filtered down
        // to those ids.
        var farmIds = _fieldDataAccess.GetFarmIdsFromFieldIds(activity.Fields.Select(f => f.Id).ToList());
        // Only farms the current account is authorized for are kept; fields of other farms are
        // rejected below.
        IEnumerable<AuthorizedFarm> farms = (await _authorizedFarmAdapter.GetAuthorizedFarmsAsync()).Where(x => farmIds.Contains(x.Id));

        // The group check runs before the empty check; a mix of groups is a conflict, while no
        // authorized farm at all, or any farm outside the authorized ones, is forbidden.
        if (farms.Select(f => f.FarmGroupId).Distinct().Count() > 1)
        {
            return Error.Conflict(
                "ACTIVITY_FIELD_MULTIPLE_FARM_GROUPS", 
                "The data entered belongs to different farm groups.");
        }

        // For example, with field farms {A, B} and only A authorized, the filtered list is {A}. B
        // has no match, so the result is forbidden even though A passed the group check.
        if (!farms.Any() || farmIds.Any(id => !farms.Any(f => f.Id == id)))
        {
            return Error.Forbidden(
                "ACTIVITY_FIELD_FORBIDDEN", 
                "The account you are accessing does not have sufficient permissions to perform this operation.");
        }

        // First() cannot fail here because the check above rejects an empty list, and all kept
        // farms share one group.
        activity.FarmGroupId = farms.First().FarmGroupId;

        return activity;
    }

    internal async Task<Result<Activity>> GetMotivationDataAsync(Activity activity)
    {
        // A motivation id that cannot be found is not an error: the id and comment are cleared,
        // and success is returned with a warning. No motivation id, or a found one, returns the
        // activity unchanged.
        if (activity.MotivationId.HasValue && await _motivationAdapter.GetMotivationCachedAsync(activity.MotivationId!.Value) is null)
        {
            var warning = Warning.Create(
                "ACTIVITY_MOTIVATION_ID_INCORRECT", 
                $"Motivation ID {activity.MotivationId} does not exist.");

            // motivation does not exist, set it as null
            activity.MotivationId = null;
            activity.MotivationComment = null;
            return Result.Success(activity, warning);
        }
        return activity;
    }

    internal async Task<Result<Activity>> GetOperationDataAsync(Activity activity)
    {
        // No OperationId leaves the activity unchanged; an id the adapter cannot resolve is a
        // conflict.
        if (activity.OperationId.HasValue)
        {
            var operation = await _operationAdapter.GetOperationAsync(activity.OperationId!.Value);
            if (operation is null)
            {
                return Error.Conflict(
                    "ACTIVITY_OPERATION_ID_INCORRECT", 
                    $"Operation ID {activity.OperationId} does not exist.");
            }

            // Copies the operation's kind, support kind and reference name onto the activity,
            // overwriting any values sent by the caller.
            activity.OperationKindId = operation.KindId;
            activity.OperationKindName = operation.KindName;
            activity.OperationSupportKindId = operation.SupportKindId;
            activity.OperationReferenceName = operation.ReferenceName;
        }
        return activity;
    }

    internal async Task<Result<Activity>> GetSeedPlantDataAsync(Activity activity, CancellationToken cancellationToken = default)
    {
        if (activity.SeedPlants is null || activity.SeedPlants.Count == 0)
        {
            return activity;
        }

        // One service call for the distinct seed plant ids; the returned map is keyed by id and
        // gives access to the stored seed plant.
        var hashSetSeedPlants = await _activitySeedPlantService.GetSeedsPlantsAsync(activity.SeedPlants.Select(sp => sp.Id).ToHashSet(), cancellationToken);
        var errors = new List<Error>();

        foreach (var seedPlant in activity.SeedPlants)
        {
            if (!hashSetSeedPlants.TryGetValue(seedPlant.Id, out var realSeedPlant))
            {
                errors.Add(
                    Error.Conflict("ACTIVITY_SEEDPLANT_ID_INCORRECT", $"Seed plant with id {seedPlant.Id} does not exist"));
            }
            else
            {
                // Matched entries get the stored FarmGroupId even when other entries fail, because
                // they are objects of the caller's activity.
                seedPlant.FarmGroupId = realSeedPlant.FarmGroupId;
            }
        }
        // Every unknown id is reported before returning, not just the first one.
        return errors.Count > 0 ? errors : activity;
    }

    internal async Task<Result<Activity>> GetFertilizerDataAsync(Activity activity, CancellationToken cancellationToken = default)
    {
        if (activity.Fertilizers is null || activity.Fertilizers.Count == 0)
        {
            return activity;
        }

        var hashSetFertilizers = await _activityFertilizerService.GetFertilizersAsync(activity.Fertilizers.Select(f => f.Id).ToHashSet(), cancellationToken);
        var errors = new List<Error>();
        
        foreach (var fertilizer in activity.Fertilizers)
        {
            if (!hashSetFertilizers.TryGetValue(fertilizer.Id, out var realFertilizer))
            {
                errors.Add(
                    Error.Conflict("ACTIVITY_FERTILIZER_ID_INCORRECT", $"Fertilizer with id {fertilizer.Id} does not exist"));
            }
            else
            {
                fertilizer.FarmGroupId = realFertilizer.FarmGroupId;
                // A fertilizer whose stored FertilizerKind is null gets kind 0.
                fertilizer.FertilizerKindId = realFertilizer.FertilizerKind ?? 0;
            }
        }

        return errors.Count > 0 ? errors : activity;
    }

    internal async Task<Result<Activity>> GetOtherSupplyDataAsync(Activity activity, CancellationToken cancellationToken = default)
    {
        if (activity.OtherSupplies is null || activity.OtherSupplies.Count == 0)
        {
            return activity;
        }

        var hashSetOtherSupplies = await _activityOtherSupplyService.GetOtherSuppliesAsync(activity.OtherSupplies.Select(sp => sp.Id).ToHashSet(), cancellationToken);
        var errors = new List<Error>();

        foreach (var otherSupply in activity.OtherSupplies)
        {
            if (!hashSetOtherSupplies.TryGetValue(otherSupply.Id, out var realOtherSupply))
            {
                errors.Add(
                    Error.Conflict("ACTIVITY_OTHERSUPPLY_ID_INCORRECT", $"Other supply with id {otherSupply.Id} does not exist"));
            }
            else
            {
                otherSupply.FarmGroupId = realOtherSupply.FarmGroupId;
            }
        }

        return errors.Count > 0 ? errors : activity;
    }

    internal async Task<Result<Activity>> GetBatchNumberDataAsync(Activity activity, CancellationToken cancellationToken = default)
    {
        if (activity.SeedPlants is null || !activity.SeedPlants.Any())
        {
            return activity;
        }

        // Uses the FarmGroupId set by GetFarmDataAsync, so this step must run after it.
        var batchNumbers = await _activitySeedPlantService.GetBatchNumbersFromSeedsPlantsAsync(activity.SeedPlants, activity.FarmGroupId, cancellationToken);
        if (batchNumbers.Count == 0)
        {
            return activity;
        }

        // Only batch numbers with an Id are used; each one is matched to a seed plant through its
        // SupplyId.
        foreach (var batchNumber in batchNumbers.Where(bn => bn.Id.HasValue))
        {
            var seedPlant = activity.SeedPlants.FirstOrDefault(sp => GuidHelper.IsEqual(sp.Id, batchNumber.SupplyId));
            if (batchNumber.Id.HasValue)
            {
                // A batch number whose SupplyId matches no seed plant is skipped. Several batch
                // numbers for the same seed plant are all appended to its existing BatchNumberIds.
                seedPlant?.BatchNumberIds.Add(batchNumber.Id!.Value);
            }
        }

        return activity;
    }

    internal async Task<Result<Activity>> GetHarvestMovementsDataAsync(Activity activity, CancellationToken cancellationToken = default)
    {
        // Runs only when the incoming activity already lists harvested movements.
        if (activity.HarvestedMovements is null || activity.HarvestedMovements.Count == 0)
        {
            return activity;
        }

        var harvestedMovements = await _activityRepository.GetActivityHarvestMovementsAsync(activity.Id, cancellationToken);
        if (!harvestedMovements.IsNullOrEmpty()) 
        {
            // Stored movements for this activity id replace the incoming list; if none are found,
            // the incoming list is kept.
            activity.HarvestedMovements = harvestedMovements.ToList();
        }

        return activity;
    }

    internal static void SanitizeSuppliesDoseAndQuantity(Activity activity)
    {
        // Keyed by field id so that each supply detail can find its worked surface.
        var fieldDictionary = activity.Fields.ToDictionary(x => x.Id, x => x);

        ProcessSupplies(activity.Fertilizers, fieldDictionary);
        ProcessSupplies(activity.SeedPlants, fieldDictionary);
        ProcessSupplies(activity.OtherSupplies, fieldDictionary);
        ProcessSupplies(activity.Phytos, fieldDictionary);
    }

    internal static void ProcessSupplies<T>(IEnumerable<SupplyActivity<T>>? supplies, Dictionary<Guid, WorkedField> workedFieldDictionary)
        where T : IWorkedFieldSupplyDetail
    {
        if (supplies is null)
        {
            return;
        }

        // Supplies with null or empty WorkedFieldDetails are skipped, and so are details whose
        // field is unknown or has no WorkedSurface.
        foreach (var supply in supplies.Where(s => s.WorkedFieldDetails?.Count > 0))
        {
            foreach (var detail in supply.WorkedFieldDetails!)
            {
                if (workedFieldDictionary.TryGetValue(detail.FieldId, out var field) && field.WorkedSurface is not null)
                {
                    if (detail.Quantity > 0)
                    {
                        // A positive Quantity always wins and overwrites Dose. For example,
                        // WorkedSurface 20000 and Quantity 50 give 50 / (20000 / 10000) = 25. A
                        // WorkedSurface of 0 makes the divisor zero.
                        detail.Dose = detail.Quantity / (field.WorkedSurface.Value / 10000);
                    }
                    // Applies only when Quantity is not positive, so at most one branch runs per
                    // detail. For example, Dose 25 on WorkedSurface 20000 gives Quantity 25 * 2 =
                    // 50. If both Quantity and Dose are zero or negative, nothing changes.
                    if (detail.Quantity <= 0 && detail.Dose > 0)
                    {
                        detail.Quantity = detail.Dose * (field.WorkedSurface.Value / 10000);
                    }
                }
            }
        }
    }
}
