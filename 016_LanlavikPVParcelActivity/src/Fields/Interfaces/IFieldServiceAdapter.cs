using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Fields.Interfaces;

/// <summary>
/// Hides field services to client project with minimalist services.
/// </summary>
public interface IFieldServiceAdapter
{
    /// <summary>
    /// Deletes a field by id.
    /// </summary>
    /// <param name="id"></param>
    Result DeleteField(Guid id);
}
