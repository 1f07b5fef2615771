/*
 * Reads one equipment by fetching an equipment list through the internal adapter and picking the
 * entry whose Id matches the query. Initialize must be called first: it stores the query and
 * derives ContractId, and Execute throws if it was skipped. Execute checks the consent filter,
 * builds the internal filter from the filter and the stored query, passes adapter errors through,
 * and turns a missing match into a not-found error.
 */
using Lanlavik.PV.ExternalServices.Equipments.GetEquipment.Abstractions;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipmentsShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Equipments.GetEquipment;

internal sealed class GetEquipmentQueryStrategy : IGetEquipmentQueryStrategy
{
    private readonly IInternalEquipmentsAdapter _adapter;
    private GetEquipmentQuery _query;

    public GetEquipmentQueryStrategy(IInternalEquipmentsAdapter adapter)
    {
        _adapter = adapter;
    }

    public Concept Concept => Concept.Equipment;
    public Guid ContractId { get; private set; }
    public ActionStrategy ActionToRealize => ActionStrategy.Read;
    public IObjectParameter ObjectParameter => _query;

    public void Initialize(GetEquipmentQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);
        _query = query;
        // Guid.Parse throws for text that is not a Guid, for example "abc".
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<GetEquipmentResponse>> Execute(StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");

        // A refused consent returns the shared forbidden error before the adapter is called.
        if (!GetEquipmentsConsentRules.IsAllowedConsent(filter))
            return GetEquipmentErrors.ForbiddenConsent();

        var internalFilter =
            GetInternalEquipmentsFilter.Create(filter, _query);

        var equipments = await _adapter
            .GetEquipmentsAsync(
                internalFilter,
                cancellationToken);

        if (equipments.IsError)
            return equipments.Errors;

        // The match is made only against the returned Results. An empty list or a list without the
        // id gives EquipmentNotFound, not an adapter error.
        var equipment = equipments
            .Value
            .Results
            .FirstOrDefault(a => a.Id == _query.EquipmentId);

        // Both branches convert implicitly to the Result type.
        return equipment is null
            ? GetEquipmentErrors.EquipmentNotFound()
            : equipment;
    }
}
