using System.Diagnostics.CodeAnalysis;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields;

/// <summary>
/// Provides the concrete implementation of the query strategy for retrieving fields.
/// This class acts as the "doer," orchestrating the call to the query adapter.
/// </summary>
[SuppressMessage("Minor Code Smell", "S1133:Deprecated code should be removed")]
[SuppressMessage("Minor Code Smell", "S101:Types should be named in PascalCase")]
internal sealed class GetFieldsQueryStrategy(
    IGetInternalFieldsQueryAdapter getInternalFieldsQueryAdapter,
    MapsterMapper.IMapper mapper
) : IGetFieldsQueryStrategy
{
    /// <summary>
    /// Initialize sets this value. ObjectParameter, PaginationParameter and Execute all rely on it,
    /// so Initialize must run before any of them.
    /// </summary>
    private GetInternalFieldsQuery? _internalQuery;

    /// <summary>
    /// Gets the business concept associated with this get fields query strategy.
    /// </summary>
    public Concept Concept => Concept.FieldManagement;

    /// <summary>
    /// Gets the contract ID extracted from the query.
    /// </summary>
    public Guid ContractId { get; private set; }

    /// <summary>
    /// Gets the action to realize (READ for this strategy).
    /// </summary>
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <summary>
    /// Gets the object parameter for consent checking.
    /// </summary>
    public IObjectParameter ObjectParameter => _internalQuery!;

    /// <summary>
    /// Gets the pagination parameters from the internal query.
    /// </summary>
    public PaginationParameter PaginationParameter => new(_internalQuery!.Page, _internalQuery.Limit, _internalQuery.Sort);

    /// <summary>
    /// Initializes the strategy with the specific query data.
    /// Maps the external query to internal query and extracts the contract ID.
    /// </summary>
    public void Initialize(GetFieldsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query, nameof(query));

        _internalQuery = mapper.Map<GetInternalFieldsQuery>(query);
        // Guid.Parse throws FormatException if ContractCode is not a GUID, so it may throw after
        // the mapping has already run.
        ContractId = Guid.Parse(query.ContractCode);
    }

    /// <summary>
    /// Executes the query strategy and retrieves the fields.
    /// The flow: 1. Validate state, 2. Check consent filter, 3. Call query adapter.
    /// </summary>
    public async Task<Result<IPaginationOffset<GetFieldResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        // This guards against Execute running on an instance that was never initialized.
        if (_internalQuery is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        var internalQuery = _internalQuery;

        if (filter is null || filter.FilterLoadingLevel == LoadingLevel.WithLoading)
        {
            if (!filter.HasConsent())
            {
                // When consent is missing, the caller gets an empty page that echoes the requested
                // Page and Limit, not an error.
                var emptyPagination = new PaginationOffset<GetFieldResponse>
                {
                    Results = [],
                    Page = PaginationParameter.Page,
                    Limit = PaginationParameter.Limit
                };
                return emptyPagination;
            }

            // The "with" expression builds a copy, so the stored query is never narrowed. Only
            // this call is limited to the FieldIds the consent filter allows.
            internalQuery = _internalQuery with
            {
                FieldIds = filter.FieldIds
            };
        }

        // This runs unfiltered when a filter is present but not at the WithLoading level.
        return await getInternalFieldsQueryAdapter.HandleAsync(internalQuery, cancellationToken);
    }
}
