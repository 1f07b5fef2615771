/*
 * Answers a request for a single harvest product. The query is validated first. The strategy is
 * then initialized with the query, and its contract, concept and read action are packed into
 * consent parameters. The consent tool gets both the parameters and the strategy, and the handler
 * returns whatever result the tool produces.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.Harvests.Abstractions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ExternalServices.Harvests.GetHarvestProduct
{
    /// <summary>
    /// Handler for the GetHarvestProduct query.
    /// </summary>
    internal class GetHarvestProductQueryHandler : IQueryHandler<GetHarvestProductQuery, GetHarvestProductResponse>
    {
        private readonly IConsentTool<GetHarvestProductResponse> _consentTools;
        private readonly IGetHarvestProductStrategy _strategy;
        private readonly IValidator<GetHarvestProductQuery> _validator;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetHarvestProductQueryHandler"/> class.
        /// </summary>
        /// <param name="consentTools">The consent tools.</param>
        /// <param name="strategy">The strategy to retrieve data.</param>
        /// <param name="validator">The validator for the query.</param>
        public GetHarvestProductQueryHandler(
            IConsentTool<GetHarvestProductResponse> consentTools, 
            IGetHarvestProductStrategy strategy, 
            IValidator<GetHarvestProductQuery> validator)
        {
            _consentTools = consentTools;
            _strategy = strategy;
            _validator = validator;
        }

        /// <inheritdoc/>
        public async Task<Result<GetHarvestProductResponse>> HandleAsync(GetHarvestProductQuery query, CancellationToken cancellationToken = default)
        {
            // Validation runs before anything touches the strategy. An invalid query never reaches
            // Initialize, where Guid.Parse would throw on a contract code it cannot parse.
            var validationResult = await _validator.ValidateAsync(query, cancellationToken);
            
            if (!validationResult.IsValid)
            {
                // The validation failures are converted into the Result error form and returned
                // directly, with no exception thrown.
                return validationResult.ToErrors();
            }

            // Initialize must come before building the parameters. ContractId stays Guid.Empty
            // until Initialize parses it from the query.
            _strategy.Initialize(query);

            // DomainId and the user come from the query itself. ContractId, Concept and
            // ActionToRealize come from the strategy that was just initialized.
            var parameters = new ConsentToolsQueryParameters
            {
                DomainId = query.DomainId,
                AuthenticatedUserId = query.AuthenticatedUserId,
                ContractId = _strategy.ContractId,
                Concept = _strategy.Concept,
                ActionToRealize = _strategy.ActionToRealize
            };

            // The strategy object itself is passed along with the parameters, and the consent
            // tool's result is returned unchanged.
            return await _consentTools.ExecuteAsync(parameters, _strategy, cancellationToken);
        }
    }
}
