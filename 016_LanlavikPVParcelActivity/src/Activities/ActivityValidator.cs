/*
 * Decides whether an activity may be added, updated or deleted by running the field and activity
 * rules. For add and update, every rule runs in a fixed order and all of their errors are pooled,
 * so the caller gets every failure at once rather than only the first. Warnings are returned only
 * when there are no errors. Deletion depends only on the activity's status.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Fields.Interfaces;
using Lanlavik.PV.Shared.ErrorHandler;
using System.Linq;
using System.Collections.Generic;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    internal sealed class ActivityValidator : IActivityValidator
    {
        private readonly IActivityRules _activityRules;
        private readonly IFieldRules _fieldRules;

        public ActivityValidator(IActivityRules activityRules, IFieldRules fieldRules)
        {
            _activityRules = activityRules;
            _fieldRules = fieldRules;
        }

        public Result CanBeAdded(Activity activity)
        {
            var errors = new List<Error>();
            var warnings = new List<Warning>();

            // Fields must be non-null here, because Select is called on it directly, unlike in the
            // activity rules, which accept a null list.
            var result = _fieldRules.AreFieldsExistAndMainSecondaryOrCIP(activity.Fields.Select(f => f.Id).ToList());
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _fieldRules.DoFieldsHaveSameHarvestYear(activity.Fields.Select(f => f.Id).ToList());
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreFieldsAndWorkedFieldsSame(activity, Enums.SupplyCategories.Phyto);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreFieldsAndWorkedFieldsSame(activity, Enums.SupplyCategories.Fertilizer);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreFieldsAndWorkedFieldsSame(activity, Enums.SupplyCategories.Seed);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreFieldsAndWorkedFieldsSame(activity, Enums.SupplyCategories.Other);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.CheckSize(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);

            // This rule can rewrite the activity's ending date, so the rules after it and the
            // caller see the corrected value. It is also the only rule whose warnings are
            // collected.
            result = _activityRules.IsEndingDateLessThanStartingDate(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);
            else if (result.IsSuccess)
            {
                if (result.Warnings?.Count > 0)
                    warnings.AddRange(result.Warnings);
            }

            result = _activityRules.IsOperationAvailableWithFields(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreParcelSurfacesGreaterThanZero(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreSeedPlantsFarmGroupValid(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreOtherSuppliesFarmGroupValid(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);

            result = _activityRules.AreFertilizersFarmGroupValid(activity);
            if (result.IsError)
                errors.AddRange(result.Errors);

            // Any error discards the collected warnings; otherwise success carries them, and the
            // list may be empty.
            if (errors.Count > 0)
                return errors;

            return Result.Success(warnings);
        }

        public Result CanBeUpdated(Activity activity)
        {
            // Updates are held to exactly the same rules as additions.
            return CanBeAdded(activity);
        }

        public Result CanBeDeleted(Activity activity)
        {
            // Deletion checks neither fields nor supplies, only that the status is one of the
            // accepted values.
            return _activityRules.IsPlannedOrRealized(activity);
        }
    }
}
