/*
 * Contract for fetching one page of equipment responses that match an internal filter, wrapped in
 * a Result.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Equipments;

public interface IInternalEquipmentsAdapter
{
    /// <summary>
    /// The token defaults to none, so callers may omit it.
    /// </summary>
    Task<Result<IPaginationOffset<GetEquipmentResponse>>> GetEquipmentsAsync(
        GetInternalEquipmentsFilter filter,
        CancellationToken cancellationToken = default);
}
