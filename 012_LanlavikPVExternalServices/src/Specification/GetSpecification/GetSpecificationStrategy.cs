/*
 * Reads one specification through the same adapter the list query uses and picks the requested id
 * from the page it returns. Initialize must run before Execute: it stores the query and turns the
 * contract code into ContractId, and Execute throws if it was skipped. A forbidden domain or an
 * absent id comes back as an error result, not an exception.
 */
using Lanlavik.PV.ExternalServices.Specification.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Specification.GetSpecification;

internal sealed class GetSpecificationStrategy(IInternalSpecificationAdapter apiSpecificationAdapter) : IGetSpecificationStrategy
{
    private const Concept _concept = Concept.Specification;
    private readonly IInternalSpecificationAdapter _apiSpecificationAdapter = apiSpecificationAdapter;
    private GetSpecificationQuery? _query;

    public Guid ContractId { get; private set; }

    public Concept Concept => Concept.Specification;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _query!;

    /// <summary>
    /// Fixed at page 1 and size 1 with no sort, whatever the query holds.
    /// </summary>
    public PaginationParameter PaginationParameter => new PaginationParameter(1, 1, string.Empty);

    public void Initialize(GetSpecificationQuery query)
    {
        _query = query ?? throw new ArgumentNullException(nameof(query));
        // Guid.Parse throws FormatException on a code that is not a GUID, so the query must
        // already have passed validation.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<GetSpecificationResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_query is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        // Unlike the list strategy, which returns an empty page here, a forbidden domain gives a
        // Forbidden error.
        if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
        {
            return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
        }

        InternalSpecificationsFilters apiFilters = InternalSpecificationsFilters.Create(filter, _query);

        Result<IPaginationOffset<GetSpecificationResponse>> specificationResult = await _apiSpecificationAdapter
            .GetSpecificationsAsync(apiFilters, cancellationToken);

        if (!specificationResult.IsSuccess)
        {
            return specificationResult.Errors;
        }

        // Searches only the results in the page the adapter returned; an id missing from that page
        // yields NotFound.
        GetSpecificationResponse? specification = specificationResult.Value.Results.FirstOrDefault(s => s.Id.Equals(_query.SpecificationId));

        if (specification is null)
        {
            return Error.NotFound("Id.NotFound", $"Specification with id {_query.SpecificationId} does not exist.");
        }

        return specification;
    }
}
