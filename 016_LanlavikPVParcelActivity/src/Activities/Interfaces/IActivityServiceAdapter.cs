using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Writes an activity (create, update, delete) once it is completed, permitted and validated.
/// </summary>
public interface IActivityServiceAdapter
{
    Result AddActivity(Activity activity);

    Result UpdateActivity(Activity activity);

    Result DeleteActivity(Guid id);
}
