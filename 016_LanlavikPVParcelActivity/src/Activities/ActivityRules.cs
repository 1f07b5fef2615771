/*
 * Business checks applied to an activity: whether supplies match the fields, date order, size
 * limits, status, operation kind, worked surfaces and whether supplies share the activity's farm
 * group. Each check returns its own Result. Most return a single Conflict, while the supply-field
 * and farm-group checks add one error for each offending supply. The ending-date check is the only
 * one that changes the activity, and it reports a warning instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    internal sealed class ActivityRules : IActivityRules
    {
        public Result AreFieldsAndWorkedFieldsSame(Activity activity, SupplyCategories supplyCategory)
        {
            // A null Fields list counts as no fields, so each supply's worked-field ids are then
            // compared against an empty list.
            var fieldIds = activity.Fields?.Select(f => f.Id).ToList() ?? new List<Guid>();

            // The category picks which supply list is compared. Any other category value produces
            // no errors and therefore success.
            var errors = supplyCategory switch
            {
                SupplyCategories.Phyto => GetMismatchErrors(activity.Phytos,
                    fieldIds,
                    "ACTIVITY_PPP_FIELD_MISMATCH",
                    "Phyto"),
                SupplyCategories.Seed => GetMismatchErrors(activity.SeedPlants,
                    fieldIds,
                    "ACTIVITY_SEEDPLANT_FIELD_MISMATCH",
                    "SeedPlant"),
                SupplyCategories.Fertilizer => GetMismatchErrors(activity.Fertilizers,
                    fieldIds,
                    "ACTIVITY_FERTI_FIELD_MISMATCH",
                    "Fertilizer"),
                SupplyCategories.Other => GetMismatchErrors(activity.OtherSupplies,
                    fieldIds,
                    "ACTIVITY_OTHERSUPPLY_FIELD_MISMATCH",
                    "OtherSupply"),
                _ => new List<Error>()
            };

            if (errors.Count > 0)
            {
                return errors;
            }

            return Result.Success();
        }

        private static List<Error> GetMismatchErrors<TDetail>(
            IEnumerable<SupplyActivity<TDetail>> activities,
            List<Guid> expectedFieldIds,
            string errorCode,
            string labelPrefix)
            where TDetail : IWorkedFieldSupplyDetail
        {
            // A null or empty supply list has nothing that could mismatch, so it passes.
            if (activities.IsNullOrEmpty())
            {
                return new List<Error>();
            }

            var errors = new List<Error>();

            foreach (var activity in activities)
            {
                var detailFieldIds = activity.WorkedFieldDetails?.Select(d => d.FieldId).ToList() ?? new List<Guid>();

                // A supply fails if it has no worked-field details at all, or if
                // ListHelper.Compare finds its detail field ids differ from the activity's field
                // ids. Each failing supply adds its own Conflict.
                if (detailFieldIds.Count == 0 || !ListHelper.Compare(expectedFieldIds, detailFieldIds))
                {
                    errors.Add(Error.Conflict(errorCode,
                        $"{labelPrefix} '{activity.Id}' : WorkedFieldDetails have not the same fields as Fields list"));
                }
            }

            return errors;
        }

        public Result<Activity> IsEndingDateLessThanStartingDate(Activity activity)
        {
            // A null ending date is skipped. If the end comes before the start, the passed-in
            // activity's ending date is overwritten with the starting date and a warning is
            // attached, so the result is still success.
            if (activity.EndingDate is not null && DateHelper.IsLessThan(activity.EndingDate, activity.StartingDate))
            {
                activity.EndingDate = activity.StartingDate;
                return Result.Success(activity,
                    Warning.Create("ACTIVITY_INCOHERENT_ENDING_DATE", "The startingDate begins after the endingDate"));
            }

            return Result.Success(activity);
        }

        public Result CheckSize(Activity activity, int maxProdFactor = 50, int maxField = 200, int maxTotalSize = 600)
        {
            var fieldsCount = activity.Fields.IsNullOrEmpty() ? 0 : activity.Fields!.Count;
            var supplies = new List<IEnumerable<object?>?> { activity.SeedPlants, activity.OtherSupplies, activity.Fertilizers, activity.Phytos };
            // Products are the entry counts of the four supply lists added together, with a null
            // list counting as zero.
            var productsCount = supplies.Where(s => s is not null).Sum(s => s!.Count());
            // Each limit can fail on its own, and the combined limit bounds fields × (1 +
            // products). With the defaults, 150 fields and 3 products give 150 × 4 = 600, which
            // passes. A fourth product gives 150 × 5 = 750, which is over 600 and fails, even
            // though neither count alone is over its limit.
            if (fieldsCount > maxField || productsCount > maxProdFactor || (fieldsCount * (1 + productsCount)) > maxTotalSize)
            {
                return Error.Conflict("ACTIVITY_TOO_LARGE", "The activity is too large");
            }

            return Result.Success();
        }

        public Result IsPlannedOrRealized(Activity activity)
        {
            // Only status values 1 and 2 pass; every other value is a Conflict.
            if (activity.Status is not (1 or 2))
            {
                return Error.Conflict("ACTIVITY_NOT_PLANNED_NOR_REALISED", $"Activity (id : '{activity.Id}') is not a realized or planned activity.");
            }

            return Result.Success();
        }

        public Result IsOperationAvailableWithFields(Activity activity)
        {
            // Only OperationSupportKindId 1 passes.
            if (activity.OperationSupportKindId != 1)
            {
                return Error.Conflict("ACTIVITY_OPERATION_NOT_ALLOWED_FOR_PLOT", "Operation not compatible with fields.");
            }
            return Result.Success();
        }

        public Result AreParcelSurfacesGreaterThanZero(Activity activity)
        {
            // Null or empty Fields pass. The loop returns at the first field whose worked surface
            // is zero or negative, so a surface of exactly zero fails too.
            if (activity.Fields?.Count > 0)
            {
                foreach (var field in activity.Fields)
                {
                    if (field.WorkedSurface <= 0)
                    {
                        return Error.Conflict("ACTIVITY_SURFACE_LESS_THAN_ZERO", "Some fields worked surface are less than 0.");
                    }
                }
            }

            return Result.Success();
        }

        public Result AreSeedPlantsFarmGroupValid(Activity activity)
        {
            // The three public farm-group checks differ only in the supply list and error code
            // they pass in.
            return AreFarmGroupValid(activity, activity.SeedPlants, "SeedPlant", "ACTIVITY_SEEDPLANT_FARM_GROUPS");
        }

        public Result AreOtherSuppliesFarmGroupValid(Activity activity)
        {
            return AreFarmGroupValid(activity, activity.OtherSupplies, "OtherSupply", "ACTIVITY_OTHERSUPPLY_FARM_GROUPS");
        }

        public Result AreFertilizersFarmGroupValid(Activity activity)
        {
            return AreFarmGroupValid(activity, activity.Fertilizers, "Fertilizer", "ACTIVITY_FERTILIZER_MULTIPLE_FARM_GROUPS");
        }

        // generic function to check that the supplies with a FarmGroup all share the same one
        // and that it matches the activity FarmGroup
        private static Result AreFarmGroupValid<T>(Activity activity,
            IEnumerable<SupplyActivity<T>>? supplies, string activityType, string errorCode) where T : IWorkedFieldSupplyDetail
        {
            if (supplies.IsNullOrEmpty())
            {
                return Result.Success();
            }
            var errors = new List<Error>();
            // Supplies without a farm group are left out here. If the remaining ids hold more than
            // one distinct value, a single error is added.
            if (supplies!.Select(s => s.FarmGroupId).Where(farmGroupId => !farmGroupId.IsNullOrEmpty()).Distinct().Count() > 1)
            {
                errors.Add(Error.Conflict(errorCode, "The data entered belongs to different farm"));
            }
            // Separately, each supply whose farm group is set and differs from the activity's adds
            // its own error. For example, supplies in groups A, A and B on an activity in A give
            // one multiple-groups error plus one error for the B supply.
            var errorList = supplies!.Where(s => s.FarmGroupId.HasValue && !GuidHelper.IsEqual(s.FarmGroupId.Value, activity.FarmGroupId)).Select(s => Error.Conflict(errorCode, $"{activityType} {s.Id} : {activityType}'s farmgroup is different from field's farmgroup"));
            errors.AddRange(errorList);
            if (errors.Count > 0)
            {
                return errors;
            }
            return Result.Success();
        }
    }
}
