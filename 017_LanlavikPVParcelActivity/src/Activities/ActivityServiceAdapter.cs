/*
 * Each public method first resolves the domain and user ids from the current HTTP user. Add then
 * builds a new action. Update and delete load the stored action with its whole child graph and
 * remove every child; update then rebuilds the children from the activity. Fill is the one mapping
 * that add and update share. Every write ends in a single synchronous SaveChanges, so an update's
 * removals and inserts are committed together.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity.Activities;

/// <summary>
/// Writes a completed, permitted and validated activity over the EF model (PV.Action and the rows hanging off it:
/// weather, worked fields, supplies per worked field, equipments, farm labours and contractors), in the domain and
/// for the user of the caller's token.
/// </summary>
internal sealed class ActivityServiceAdapter(ParcelActivityDbContext dbContext, IHttpContextAccessor httpContextAccessor) : IActivityServiceAdapter
{
    public Result AddActivity(Activity activity)
    {
        var caller = GetCaller();
        if (caller.IsError)
        {
            return caller.Errors;
        }

        var (domainId, userId) = caller.Value;
        if (GuidHelper.IsNullOrEmpty(activity.Id))
        {
            // The id is set on the caller's object, so after the call the caller can read the
            // generated id.
            activity.Id = Guid.NewGuid();
        }

        // DomainId comes from the caller, never from the activity, so an action is always written
        // in the caller's domain.
        var action = new ActionEntity { Id = activity.Id, DomainId = domainId };
        Fill(action, activity, domainId, userId);
        dbContext.Actions.Add(action);
        dbContext.SaveChanges();
        return Result.Success();
    }

    public Result UpdateActivity(Activity activity)
    {
        var caller = GetCaller();
        if (caller.IsError)
        {
            return caller.Errors;
        }

        var (domainId, userId) = caller.Value;
        // The lookup filters on domain as well as id, so an action of another domain is reported
        // as not existing.
        var action = LoadAction(activity.Id, domainId);
        if (action is null)
        {
            // A missing action gives a Conflict error with code ACTIVITY_NOT_EXISTING, not a
            // not-found error.
            return Error.Conflict("ACTIVITY_NOT_EXISTING", $"The specified resource {activity.Id} does not exist.");
        }

        // Children are removed before Fill replaces the navigation collections, and both changes
        // are saved by the one SaveChanges below.
        RemoveChildren(action);
        Fill(action, activity, domainId, userId);
        dbContext.SaveChanges();
        return Result.Success();
    }

    public Result DeleteActivity(Guid id)
    {
        var caller = GetCaller();
        if (caller.IsError)
        {
            return caller.Errors;
        }

        var action = LoadAction(id, caller.Value.DomainId);
        if (action is null)
        {
            return Error.Conflict("ACTIVITY_NOT_EXISTING", $"The specified resource {id} does not exist.");
        }

        // Children go first because deletes are not left to the database: the weather and
        // support-third relations, for example, are configured with ClientSetNull.
        RemoveChildren(action);
        dbContext.Actions.Remove(action);
        dbContext.SaveChanges();
        return Result.Success();
    }

    /// <summary>
    /// Steps run in order. A missing user gives ACTIVITY_NO_CALLER as Unauthorized; then the domain
    /// id is read, then the user id, and the errors of the first failing step are returned.
    /// </summary>
    private Result<(int DomainId, Guid UserId)> GetCaller()
    {
        var user = httpContextAccessor.HttpContext?.User;
        if (user is null)
        {
            return Error.Unauthorized("ACTIVITY_NO_CALLER", "No signed-in caller.");
        }

        var domainId = user.GetDomainId();
        if (domainId.IsError)
        {
            return domainId.Errors;
        }

        var userId = user.GetUserId();
        if (userId.IsError)
        {
            return userId.Errors;
        }

        return (domainId.Value, userId.Value);
    }

    /// <summary>
    /// Eager-loads every child collection that RemoveChildren deletes. AsSplitQuery runs a separate
    /// SQL query per included collection, which avoids the row multiplication of one large join.
    /// Children not included here are not seen by RemoveChildren.
    /// </summary>
    private ActionEntity? LoadAction(Guid id, int domainId) => dbContext.Actions
        .Include(a => a.ActionWeather)
        .Include(a => a.ActionSupplies).ThenInclude(s => s.ActionSupplySupplyBatchNumbers)
        .Include(a => a.ActionSupports).ThenInclude(s => s.ActionSupportSupplies).ThenInclude(s => s.ActionSupportSupplyTfi)
        .Include(a => a.ActionSupports).ThenInclude(s => s.ActionSupportEquipments)
        .Include(a => a.ActionSupports).ThenInclude(s => s.ActionSupportThirds)
        .Include(a => a.ActionSupports).ThenInclude(s => s.ActionSupportHarvests).ThenInclude(h => h.ActionSupportHarvestMovements)
        .AsSplitQuery()
        .FirstOrDefault(a => a.Id == id && a.DomainId == domainId);

    /// <summary>
    /// Deletes leaf rows before their parents. For each support it removes the TFI records, then
    /// the support supplies, equipments, thirds, harvest movements and harvests. It then removes
    /// the batch numbers, action supplies, supports and the weather. The collections are emptied
    /// afterwards, so the action holds no reference to removed rows when Fill or Remove follows.
    /// </summary>
    private void RemoveChildren(ActionEntity action)
    {
        foreach (var support in action.ActionSupports)
        {
            dbContext.RemoveRange(support.ActionSupportSupplies.Where(s => s.ActionSupportSupplyTfi is not null).Select(s => s.ActionSupportSupplyTfi!));
            dbContext.RemoveRange(support.ActionSupportSupplies);
            dbContext.RemoveRange(support.ActionSupportEquipments);
            dbContext.RemoveRange(support.ActionSupportThirds);
            dbContext.RemoveRange(support.ActionSupportHarvests.SelectMany(h => h.ActionSupportHarvestMovements));
            dbContext.RemoveRange(support.ActionSupportHarvests);
        }

        dbContext.RemoveRange(action.ActionSupplies.SelectMany(s => s.ActionSupplySupplyBatchNumbers));
        dbContext.RemoveRange(action.ActionSupplies);
        dbContext.RemoveRange(action.ActionSupports);
        if (action.ActionWeather is not null)
        {
            dbContext.Remove(action.ActionWeather);
        }

        action.ActionSupplies = [];
        action.ActionSupports = [];
        action.ActionWeather = null;
    }

    /// <summary>
    /// Unspecified values are taken as already UTC and only relabelled, while Local values are
    /// converted, and null stays null. Example: 10:00 Unspecified stays 10:00 marked UTC, while
    /// 10:00 Local on a UTC+2 machine becomes 08:00 UTC.
    /// </summary>
    private static DateTime? AsUtc(DateTime? value) => value is null ? null
        : value.Value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc) : value.Value.ToUniversalTime();

    private static void Fill(ActionEntity action, Activity activity, int domainId, Guid userId)
    {
        // Read once, so both modification stamps carry the same instant.
        var now = DateTime.UtcNow;
        // When GuidHelper.IsNullOrEmpty holds for the farm group id, null is stored instead.
        action.FarmGroupId = GuidHelper.IsNullOrEmpty(activity.FarmGroupId) ? null : activity.FarmGroupId;
        action.ActionStatusId = (ActionStatuses)activity.Status;
        action.MotivationId = activity.MotivationId;
        action.MotivationComment = activity.MotivationComment;
        action.HarvestYearId = activity.HarvestYearId;
        action.OperationId = activity.OperationId ?? Guid.Empty;
        action.StartingDate = AsUtc(activity.StartingDate);
        action.EndingDate = AsUtc(activity.EndingDate);
        action.Duration = activity.Duration;
        action.Comment = activity.Comment;
        action.DrenchVolume = activity.DrenchVolume;
        action.BurryingModeId = activity.IncorporationModeId;
        action.BurryingDelayId = activity.IncorporationDelayId;
        action.IsBellatroPreco = activity.SourceCode == (int)ActivitySourceKind.Isapreco;
        action.LastModificationUTCDate = now;
        action.LastUserModificationUTCDate = now;
        action.LastUserModificationUserId = userId;

        // A weather row is always created, even without weather input. In that case every measure
        // is null and a new WeatherId is generated, which is needed because the configuration
        // never lets the database generate this key.
        action.ActionWeather = new ActionWeatherEntity
        {
            WeatherId = activity.Weather is null || GuidHelper.IsNullOrEmpty(activity.Weather.Id) ? Guid.NewGuid() : activity.Weather.Id,
            ActionId = action.Id,
            DomainId = domainId,
            WeatherKindId = activity.Weather?.Weather,
            Temperature = activity.Weather?.Temperature,
            Hygrometry = activity.Weather?.Hygrometry,
            ThreeDaysPrecipitation = activity.Weather?.ThreeDaysPrecipitation,
            WindSpeed = activity.Weather?.WindSpeed,
            WindDirection = activity.Weather?.WindDirection
        };

        // One worked field per support; the supplies, equipments and thirds hang off the support of their field.
        var supports = new Dictionary<Guid, ActionSupportEntity>();
        // Keyed by worked-field id, so a repeated field id overwrites the earlier entry. Supplies,
        // equipments and thirds are matched to a support only through this key.
        foreach (var field in activity.Fields ?? [])
        {
            supports[field.Id] = new ActionSupportEntity
            {
                ActionId = action.Id,
                SupportId = field.SupportId,
                DomainId = domainId,
                WorkedSurface = field.WorkedSurface,
                GrowthStageId = field.GrowthStage is null || GuidHelper.IsNullOrEmpty(field.GrowthStage.Id) ? null : field.GrowthStage.Id,
                SPEKindId = field.SPEKindId,
                ZNTKindId = field.ZNTKindId,
                SupportOrder = field.SupportOrder,
                Comment = field.Comment,
                RecognitionId = field.RecognitionId,
                GuidanceId = field.GuidanceId,
                PhenologicalStageId = field.PhenologicalStageId
            };
        }

        // Only one support entity per SupportId is attached to the action: the first one the
        // dictionary enumerates.
        action.ActionSupports = supports.Values.GroupBy(s => s.SupportId).Select(g => g.First()).ToList();

        // Phytos, seed plants, fertilizers and other supplies are flattened, in that order, into
        // one list of (supply id, comment, per-field details).
        var supplies = new List<(Guid SupplyId, string? Comment, IEnumerable<IWorkedFieldSupplyDetail> Details)>();
        supplies.AddRange((activity.Phytos ?? []).Select(s => (s.Id, s.Comment, (IEnumerable<IWorkedFieldSupplyDetail>)(s.WorkedFieldDetails ?? []))));
        supplies.AddRange((activity.SeedPlants ?? []).Select(s => (s.Id, s.Comment, (IEnumerable<IWorkedFieldSupplyDetail>)(s.WorkedFieldDetails ?? []))));
        supplies.AddRange((activity.Fertilizers ?? []).Select(s => (s.Id, s.Comment, (IEnumerable<IWorkedFieldSupplyDetail>)(s.WorkedFieldDetails ?? []))));
        supplies.AddRange((activity.OtherSupplies ?? []).Select(s => (s.Id, s.Comment, (IEnumerable<IWorkedFieldSupplyDetail>)(s.WorkedFieldDetails ?? []))));

        // Creates one action supply row per distinct supply id, using the comment of its first
        // occurrence. Example: a phyto and a fertilizer that both have id S, with comments "a"
        // then "b", give one row with comment "a".
        action.ActionSupplies = supplies.GroupBy(s => s.SupplyId)
            .Select(g => new ActionSupplyEntity { ActionId = action.Id, SupplyId = g.Key, DomainId = domainId, Comment = g.First().Comment })
            .ToList();

        foreach (var (supplyId, _, details) in supplies)
        {
            foreach (var detail in details)
            {
                // Details whose field is not among the activity's fields are dropped, and a supply
                // already on that support keeps its first quantity. Example: details for field F
                // with quantities 2 then 3 for supply S give one row with quantity 2.
                if (supports.TryGetValue(detail.FieldId, out var support)
                    && support.ActionSupportSupplies.All(s => s.SupplyId != supplyId))
                {
                    support.ActionSupportSupplies.Add(new ActionSupportSupplyEntity
                    {
                        ActionId = action.Id,
                        SupportId = support.SupportId,
                        SupplyId = supplyId,
                        DomainId = domainId,
                        Quantity = detail.Quantity
                    });
                }
            }
        }

        foreach (var equipment in activity.Equipments ?? [])
        {
            // Same rule as for supplies: unknown field ids are skipped, and an equipment repeated
            // on one support keeps its first duration.
            if (supports.TryGetValue(equipment.FieldId, out var support)
                && support.ActionSupportEquipments.All(e => e.EquipmentId != equipment.EquipmentId))
            {
                support.ActionSupportEquipments.Add(new ActionSupportEquipmentEntity
                {
                    ActionId = action.Id, SupportId = support.SupportId, EquipmentId = equipment.EquipmentId, DomainId = domainId, Duration = equipment.Duration
                });
            }
        }

        // Farm labours come before contractors, so when both name the same third for one field,
        // the farm labour's duration is the one kept.
        var thirds = (activity.FarmLabors ?? []).Select(l => (ThirdId: l.FarmLaborId, l.FieldId, l.Duration))
            .Concat((activity.AgriculturalContractors ?? []).Select(c => (ThirdId: c.ThirdPartyId, c.FieldId, c.Duration)));
        foreach (var third in thirds)
        {
            if (supports.TryGetValue(third.FieldId, out var support)
                && support.ActionSupportThirds.All(t => t.ThirdId != third.ThirdId))
            {
                support.ActionSupportThirds.Add(new ActionSupportThirdEntity
                {
                    ActionId = action.Id, SupportId = support.SupportId, ThirdId = third.ThirdId, DomainId = domainId, Duration = third.Duration
                });
            }
        }
    }
}
