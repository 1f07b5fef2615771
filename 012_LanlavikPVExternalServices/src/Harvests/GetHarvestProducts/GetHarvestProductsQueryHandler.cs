/*
 * Answers a request for a page of harvest products. It follows the same sequence as the
 * single-product handler: validate, initialize the strategy, build consent parameters from the
 * query and the strategy, then delegate to the consent tool. Only the result type differs. Here
 * the response is an offset-paginated collection, so the tool is typed for IPaginationOffset of
 * the product response.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProducts
{
    /// <summary>
    /// Handler for the GetHarvestProducts query.
    /// </summary>
    internal class GetHarvestProductsQueryHandler : IQueryHandler<GetHarvestProductsQuery, IPaginationOffset<GetHarvestProductResponse>>
    {
        private readonly IConsentTool<IPaginationOffset<GetHarvestProductResponse>> _consentTools;
        private readonly IGetHarvestProductsStrategy _strategy;
        private readonly IValidator<GetHarvestProductsQuery> _validator;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetHarvestProductsQueryHandler"/> class.
        /// </summary>
        /// <param name="consentTools">The consent tools.</param>
        /// <param name="strategy">The strategy to retrieve data.</param>
        /// <param name="validator">The validator for the query.</param>
        public GetHarvestProductsQueryHandler(
            IConsentTool<IPaginationOffset<GetHarvestProductResponse>> consentTools,
            IGetHarvestProductsStrategy strategy,
            IValidator<GetHarvestProductsQuery> validator)
        {
            _consentTools = consentTools;
            _strategy = strategy;
            _validator = validator;
        }

        /// <inheritdoc/>
        public async Task<Result<IPaginationOffset<GetHarvestProductResponse>>> HandleAsync(GetHarvestProductsQuery query, CancellationToken cancellationToken = default)
        {
            // Validation runs before Initialize. An invalid contract code is therefore reported as
            // a validation error and does not surface as a Guid.Parse exception.
            var validationResult = await _validator.ValidateAsync(query, cancellationToken);
            if (!validationResult.IsValid)
            {
                // The failures are returned as an error Result, and the strategy is left
                // untouched.
                return validationResult.ToErrors();
            }

            // Initialize stores the query and sets ContractId; the parameters built below depend
            // on both. Without this call, ContractId would still be Guid.Empty.
            _strategy.Initialize(query);

            // Concept and ActionToRealize are fixed by the strategy (HarvestProducts and Read),
            // while the domain and user come straight from the request.
            var parameters = new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = _strategy.ContractId,
                Concept = _strategy.Concept,
                ActionToRealize = _strategy.ActionToRealize
            };

            // The consent tool gets the initialized strategy along with the parameters. Its result
            // is returned without any further mapping.
            return await _consentTools.ExecuteAsync(parameters, _strategy, cancellationToken);
        }
    }
}
