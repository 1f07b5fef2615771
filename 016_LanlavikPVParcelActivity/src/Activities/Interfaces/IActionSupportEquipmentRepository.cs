using Lanlavik.PV.ParcelActivity.Activities.DTOs;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Equipments used on an activity's worked fields.
/// </summary>
public interface IActionSupportEquipmentRepository
{
    Task<ActivityEquipmentDTO[]> GetEquipmentsAsync(Guid actionId, CancellationToken cancellationToken = default);
}
