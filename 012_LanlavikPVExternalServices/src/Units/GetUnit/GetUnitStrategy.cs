/*
 * Reads one unit for the consent tool: Initialize stores the query and parses its contract code,
 * and Execute later checks the domain against the consent filter before asking the units adapter
 * for the unit.
 */
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.ExternalServices.Units.Abstractions;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Units.GetUnit;

internal class GetUnitStrategy(IInternalUnitsAdapter apiUnitsAdapter) : IGetUnitStrategy
{
    private GetUnitQuery? _query;

    public Guid ContractId { get; private set; }

    public static Concept Concept => Concept.Unit;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter? ObjectParameter => _query;

    public async Task<Result<GetUnitResponse>> Execute(StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // A domain rejected by the consent filter yields a Forbidden result and the adapter is not
        // called.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        }

        // Adapters
        return await apiUnitsAdapter.GetUnitAsync(_query.UnitId, cancellationToken);
    }

    public void Initialize(GetUnitQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws FormatException for a code that is not a GUID; the handler validates
        // the query before calling this.
        ContractId = Guid.Parse(query.ContractCode);
    }
}
