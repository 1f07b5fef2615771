/*
 * Reads equipment for a single query. Initialize stores the query and parses its contract code.
 * Execute then checks consent on the given filter and, only when it is allowed, passes a filter
 * built from both to the adapter. Concept and action are fixed as Equipment and Read.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments.Abstractions;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Enums;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipments;

internal sealed class GetEquipmentsQueryStrategy(IInternalEquipmentsAdapter adapter)
    : IGetEquipmentsQueryStrategy
{
    /// <summary>
    /// Null until Initialize runs, so each instance carries the state of one query.
    /// </summary>
    private GetEquipmentsQuery? _query;

    public Concept          Concept          => Concept.Equipment;
    public Guid             ContractId       { get; private set; }
    public ActionStrategy   ActionToRealize  => ActionStrategy.Read;
    public IObjectParameter ObjectParameter  => _query!;
    public PaginationParameter PaginationParameter =>
        new(_query!.Page, _query.Limit, _query.Sort);

    public void Initialize(GetEquipmentsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        _query     = query;
        // Throws FormatException when the contract code is not a GUID string.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IPaginationOffset<GetEquipmentResponse>>> Execute(
            StrategyFilter filter,
            CancellationToken cancellationToken = default)
    {
        if (_query is null)
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

        // Only a WorkingFarm level, or Corporation with at least one company or farm group id,
        // passes; a null filter returns the forbidden error.
        if (!filter.IsAllowedConsent())
            return GetEquipmentsErrors.ForbiddenConsent();

        var internalFilter = GetInternalEquipmentsFilter.Create(filter, _query);

        return await adapter.GetEquipmentsAsync(internalFilter, cancellationToken);
    }
}
