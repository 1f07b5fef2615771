using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldShared;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using FluentValidation;
namespace Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFields;

/// <summary>
/// The main business logic handler for getting a list of fields.
/// </summary>
internal sealed class GetFieldsQueryHandler
    : IGetFieldsQueryHandler
{
    private readonly IConsentTool<IPaginationOffset<GetFieldResponse>> _consentTool;
    private readonly IGetFieldsQueryStrategyFactory _strategyFactory;
    private readonly IValidator<GetFieldsQuery> _validator;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetFieldsQueryHandler"/> class.
    /// </summary>
    /// <param name="consentTool">The consent tool.</param>
    /// <param name="strategyFactory">The factory for creating the query strategy.</param>
    /// <param name="validator">The validator for the query.</param>
    public GetFieldsQueryHandler(
        IConsentTool<IPaginationOffset<GetFieldResponse>> consentTool,
        IGetFieldsQueryStrategyFactory strategyFactory,
        IValidator<GetFieldsQuery> validator
    )
    {
        _consentTool = consentTool;
        _strategyFactory = strategyFactory;
        _validator = validator;
    }

    /// <summary>
    /// Handles the query to get fields, applying validation and consent checks.
    /// </summary>
    /// <param name="query">The query request.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation, containing the query result.</returns>
    public async Task<Result<IPaginationOffset<GetFieldResponse>>> HandleAsync(
        GetFieldsQuery query,
        CancellationToken cancellationToken = default
    )
    {
        // An invalid query returns its validation errors before any strategy is created or consent
        // is checked.
        var validationResult = await _validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        // Create maps the query and parses ContractCode. The ContractId read below depends on
        // that.
        var getFieldsStrategy = _strategyFactory.Create(query);

        // The consent tool gets both the consent parameters and the strategy, and it is given the
        // strategy to run with its StrategyFilter.
        return await _consentTool.ExecuteAsync(
            new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = getFieldsStrategy.ContractId,
                Concept = getFieldsStrategy.Concept,
                ActionToRealize = getFieldsStrategy.ActionToRealize
            },
            getFieldsStrategy,
            cancellationToken
        );
    }
}
