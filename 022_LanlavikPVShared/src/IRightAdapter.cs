using Lanlavik.Data;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Asks the Right service whether the caller holds rights.
/// </summary>
public interface IRightAdapter
{
    /// <summary>
    /// Whether the caller holds each right, keyed by right id.
    /// </summary>
    Task<Dictionary<string, bool>> GetRightsAsync(IEnumerable<HasRightParameter> rightParameters, CancellationToken cancellationToken = default);

    /// <summary>
    /// The ids of the rights the caller lacks, with a 403 error each.
    /// </summary>
    [Obsolete("Cette méthode est obsolète, utilisez CheckRightsAsync à la place.")]
    Task<BusinessResult<List<string>>> GetConflictedRightsAsync(List<HasRightParameterWithErrorMessage> rightParameters, CancellationToken cancellationToken = default);

    /// <summary>
    /// Success when the caller holds every right; otherwise a Forbidden error a missing right.
    /// </summary>
    Task<Result> CheckRightsAsync(IEnumerable<HasRightParameterWithErrorMessage> rightParameters, CancellationToken cancellationToken = default);
}
