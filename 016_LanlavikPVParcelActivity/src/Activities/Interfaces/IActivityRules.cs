/*
 * Declares the rules checked on an activity, each answered by a Result rather than a bool.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Business rules an activity must meet to be written.
/// </summary>
public interface IActivityRules
{
    Result AreFieldsAndWorkedFieldsSame(Activity activity, SupplyCategories supplyCategory);

    /// <summary>
    /// The only rule whose Result carries the activity instead of being a bare Result.
    /// </summary>
    Result<Activity> IsEndingDateLessThanStartingDate(Activity activity);

    /// <summary>
    /// Unless the caller passes other values, the limits are maxProdFactor 50, maxField 200 and
    /// maxTotalSize 600.
    /// </summary>
    Result CheckSize(Activity activity, int maxProdFactor = 50, int maxField = 200, int maxTotalSize = 600);

    Result IsPlannedOrRealized(Activity activity);

    Result IsOperationAvailableWithFields(Activity activity);

    Result AreParcelSurfacesGreaterThanZero(Activity activity);

    Result AreSeedPlantsFarmGroupValid(Activity activity);

    Result AreOtherSuppliesFarmGroupValid(Activity activity);

    Result AreFertilizersFarmGroupValid(Activity activity);
}
