/*
 * Runs one read of a field's cultural specifications after a consent check for that field.
 * Initialize maps the public query to the internal query, keeps the field id separately and parses
 * the contract code. Execute refuses to run before Initialize and returns an empty page when the
 * filter grants no consent for the field. Otherwise it sends the adapter a copy of the internal
 * query with the field id set.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.FieldSpecifications;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using MapsterMapper;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;

internal sealed class GetFieldSpecificationsQueryStrategy(
    IGetInternalFieldSpecificationsQueryAdapter getInternalFieldSpecificationsQueryAdapter,
    IMapper mapper) : IGetFieldSpecificationsQueryStrategy
{
    private readonly IGetInternalFieldSpecificationsQueryAdapter _fieldSpecificationsQueryAdapter = getInternalFieldSpecificationsQueryAdapter;
    private readonly IMapper _mapper = mapper;

    /// <summary>
    /// Holds the mapped query. Unlike the activities strategy, ObjectParameter exposes this
    /// internal form rather than the caller's query.
    /// </summary>
    private GetInternalFieldSpecificationsQuery _internalQuery = default!;
    private Guid _fieldId;

    public Guid ContractId { get; private set; }

    private const Concept _concept = Concept.FieldCulturalSpecifications;

    public Concept Concept => _concept;

    public ActionStrategy ActionToRealize => ActionStrategy.Read;

    public IObjectParameter ObjectParameter => _internalQuery;

    public PaginationParameter PaginationParameter => new(_internalQuery.Page, _internalQuery.Limit, _internalQuery.Sort);

    public void Initialize(GetFieldSpecificationsQuery query)
    {
        ArgumentNullException.ThrowIfNull(query);

        _internalQuery = _mapper.Map<GetInternalFieldSpecificationsQuery>(query);
        _fieldId = query.FieldId;
        // A contract code that is not a GUID makes this call throw.
        ContractId = Guid.Parse(query.ContractCode);
    }

    public async Task<Result<IPaginationOffset<GetFieldSpecificationResponse>>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
    {
        if (_internalQuery is null)
        {
            throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
        }

        if (!GetFieldSpecificationsConsentRules.HasConsent(filter, _fieldId))
        {
            // Without consent the caller gets an empty page that carries the requested page and
            // limit.
            return new PaginationOffset<GetFieldSpecificationResponse>
            {
                Results = [],
                Page = PaginationParameter.Page,
                Limit = PaginationParameter.Limit,
            };
        }

        // The with-expression makes a copy, so the stored query stays unchanged and the field id
        // always comes from the original query.
        GetInternalFieldSpecificationsQuery internalQuery = _internalQuery with { FieldId = _fieldId };

        return await _fieldSpecificationsQueryAdapter.HandleAsync(internalQuery, cancellationToken);
    }
}
