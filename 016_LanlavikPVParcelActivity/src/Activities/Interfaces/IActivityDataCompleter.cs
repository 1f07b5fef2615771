using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Fills in what a posted activity leaves out (harvest year, supports, referential data).
/// </summary>
public interface IActivityDataCompleter
{
    Task<Result<Activity>> GetMissingDatasAsync(Activity activity);
}
