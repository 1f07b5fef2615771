/*
 * Validates a farm-labor query, then runs it through the consent tool with the injected strategy.
 * The strategy is stateful: Initialize stores the query and sets ContractId, so the handler must
 * call it before it reads ContractId, Concept and ActionToRealize into the consent parameters.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.FarmLabors.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabors;

/// <summary>
/// A handler that handles a <see cref="GetFarmLaborsQuery"/>.
/// </summary>
internal sealed class GetFarmLaborsQueryHandler : IQueryHandler<GetFarmLaborsQuery, IPaginationOffset<GetFarmLaborResponse>>
{
    private readonly IConsentTool<IPaginationOffset<GetFarmLaborResponse>> _consentTools;
    private readonly IGetFarmLaborsStrategy _getStrategy;
    private readonly IValidator<GetFarmLaborsQuery> _validator;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetFarmLaborsQueryHandler"/> class.
    /// </summary>
    /// <param name="consentTools">Consent tools for retrieving farm labors.</param>
    /// <param name="strategy">Strategy for filtering farm labors.</param>
    /// <param name="validator">Validator to check query validity.</param>
    public GetFarmLaborsQueryHandler(
        IConsentTool<IPaginationOffset<GetFarmLaborResponse>> consentTools,
        IGetFarmLaborsStrategy strategy,
        IValidator<GetFarmLaborsQuery> validator)
    {
        _consentTools = consentTools;
        _getStrategy = strategy;
        _validator = validator;
    }

    /// <inheritdoc />
    public async Task<Result<IPaginationOffset<GetFarmLaborResponse>>> HandleAsync(GetFarmLaborsQuery query, CancellationToken cancellationToken)
    {
        FluentValidation.Results.ValidationResult validationResult = await _validator.ValidateAsync(query, cancellationToken);

        if (!validationResult.IsValid)
        {
            // Validation failures are returned as an error result, and the strategy is left
            // uninitialized.
            return validationResult.ToErrors();
        }

        // Must run before queryParams is built, because ContractId is only set here, from the
        // query's contract code.
        _getStrategy.Initialize(query);

        // User and domain come from the query, while contract, concept and action come from the
        // strategy.
        ConsentToolsQueryParameters queryParams = new ()
        {
            AuthenticatedUserId = query.UserId,
            DomainId = query.DomainId,
            ActionToRealize = _getStrategy.ActionToRealize,
            Concept = _getStrategy.Concept,
            ContractId = _getStrategy.ContractId,
        };

        // The same initialized strategy instance is passed, so the consent tool can call it with
        // its consent filter.
        return await this._consentTools.ExecuteAsync(queryParams, this._getStrategy, cancellationToken);
    }
}
