/*
 * Declares checks that each return a Result telling whether an Activity may be added, updated or
 * deleted.
 */
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

public interface IActivityValidator
{
    Result CanBeAdded(Activity activity);
    Result CanBeUpdated(Activity activity);
    Result CanBeDeleted(Activity activity);
}
