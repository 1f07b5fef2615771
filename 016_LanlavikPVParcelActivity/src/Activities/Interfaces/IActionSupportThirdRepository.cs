using Lanlavik.PV.ParcelActivity.Activities.DTOs;

namespace Lanlavik.PV.ParcelActivity.Activities.Interfaces;

/// <summary>
/// Thirds (farm labour, contractors) working on an activity's worked fields.
/// </summary>
public interface IActionSupportThirdRepository
{
    Task<IReadOnlyList<ActivityThirdDTO>> GetThirdsAsync(Guid actionId, CancellationToken cancellationToken = default);
}
