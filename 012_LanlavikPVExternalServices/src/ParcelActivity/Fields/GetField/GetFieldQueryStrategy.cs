/*
 * Fetches a single field by id through the internal fields adapter, as a strategy that declares
 * its consent concept, contract and action. Initialize must run first: it stores a one-item query,
 * the field id and the contract id. Execute may check consent, then queries the adapter and
 * returns the matching field or a not-found error.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetField;

internal sealed class GetFieldQueryStrategy(IGetInternalFieldsQueryAdapter getInternalFieldsQueryAdapter)
    : IGetFieldQueryStrategy
{
    /// <summary>
    /// Stays null until Initialize runs; Execute throws while it is null, and the properties below
    /// dereference it without a check.
    /// </summary>
    private GetInternalFieldsQuery? _internalQuery;
    private Guid _fieldId;

    // # Consent tool
    public Shared.Enums.Concept Concept => Shared.Enums.Concept.Production;

    public Guid ContractId { get; private set; }

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _internalQuery!;

    public PaginationParameter PaginationParameter =>
        new(_internalQuery!.Page, _internalQuery!.Limit, _internalQuery!.Sort);

    public void Initialize(GetFieldQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Page 1 with a limit of 1, because Execute asks for exactly one field id.
        _internalQuery = new GetInternalFieldsQuery
        {
            AuthenticatedUserId = query.AuthenticatedUserId,
            DomainId = query.DomainId,
            Page = 1,
            Limit = 1
        };

        _fieldId = query.FieldId;
        // Guid.Parse throws a FormatException when the contract code is not a GUID.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<GetFieldResponse>> Execute(StrategyFilter? filter,
        CancellationToken cancellationToken = default)
    {
        if (_internalQuery is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // The with expression copies the stored query, so the stored one keeps no field ids.
        var query = _internalQuery with { FieldIds = [_fieldId] };

        // A null filter or a partial loading level goes through the consent rules; any other level
        // skips this check.
        if (filter is null or { FilterLoadingLevel: Shared.Enums.LoadingLevel.Partial })
        {
            if (!GetFieldConsentRules.HasConsent(filter, _fieldId))
            {
                return Error.Forbidden("Consent.FieldId.Forbidden", "Field ID is not allowed.");
            }
        }

        var result = await getInternalFieldsQueryAdapter.HandleAsync(query, cancellationToken);

        if (result.IsError)
        {
            return result.Errors;
        }

        // The id is matched again here, and an empty result list yields NotFound.
        var field = result.Value.Results.FirstOrDefault(a => a.Id == _fieldId);

        return field is null
            ? Error.NotFound("FIELD_NOT_FOUND", "The requested field does not exist.")
            : field;
    }
}
