/*
 * Reads phytos for one query once consent allows it. Initialize stores the query and parses its
 * contract code into ContractId. The properties expose the Phytos concept, a read action, the
 * query as object parameter, and its paging. Execute checks the domain against the filter and then
 * calls the phytos adapter.
 */
using Lanlavik.PV.ExternalServices.Business.Phytos.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Business.Phytos.GetPhytos;

public sealed class GetPhytosStrategy(IInternalPhytosAdapter apiPhytosAdapter) : IGetPhytosStrategy
{
    private GetPhytosQuery? _query;
    private const Concept _concept = Concept.Phytos;

    public void Initialize(GetPhytosQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws FormatException when the contract code is not a GUID.
        ContractId = Guid.Parse(query.ContractCode);
    }

    /// <summary>
    /// Gets the ID of the contract.
    /// </summary>
    public Guid ContractId { get; private set; }

    /// <summary>
    /// Gets the concept of the resource.
    /// </summary>
    public Concept Concept => _concept;

    /// <summary>
    /// Gets the action to realize on the resource.
    /// </summary>
    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    /// <summary>
    /// The object parameter.
    /// </summary>
    public IObjectParameter? ObjectParameter => _query;

    /// <summary>
    /// The pagination parameters.
    /// </summary>
    public PaginationParameter PaginationParameter => new(_query!.Page, _query.Limit, _query.Sort);

    public async Task<Result<IPaginationOffset<GetPhytoResponse>>> Execute(
        StrategyFilter filter,
        CancellationToken cancellationToken = default)
    {
        // Guards against Execute running before Initialize, when there is no query to read.
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }
        // Domain consent is checked before the adapter call, so a refused domain returns a
        // Forbidden error without fetching data.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden(
                "Consent.DomainId.Forbidden",
                "The DomainId is not allowed.");
        }
        // Copies only paging, sort and start date into the filter; DomainId and ContractCode are
        // not passed to the adapter.
        var phytosFilter = new PhytosFilter
        {
            Limit = _query.Limit,
            Page = _query.Page,
            Sort = _query.Sort,
            FromDateTime = _query.FromDateTime
        };

        return await apiPhytosAdapter.GetPhytosAsync(phytosFilter, cancellationToken);
    }
}
