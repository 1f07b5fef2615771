/*
 * Serves a harvest-year request through the consent tool. It validates the parameters, loads them
 * into the scoped strategy, builds the consent query from the same parameters and returns whatever
 * result the consent tool produces for that query and strategy. The strategy instance is shared
 * within the DI scope, so Initialize overwrites any parameters stored earlier in that scope.
 */
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using FluentValidation;

namespace Lanlavik.PV.ExternalServices
{
    internal class HarvestYearService : IHarvestYearService
    {
        private IConsentTool<List<HarvestYear>> _consentTool;
        private IValidator<IHaveContractCode> _validator;
        private IGetHarvestYearsStrategy _getHarvestYearsStrategy;

        public HarvestYearService(IConsentTool<List<HarvestYear>> consentTool,
                                  IValidator<IHaveContractCode> validator,
                                  IGetHarvestYearsStrategy getHarvestYearsStrategy
            )
        {
            _consentTool = consentTool;
            _validator = validator;
            _getHarvestYearsStrategy = getHarvestYearsStrategy;
        }

        /// <summary>
        /// Gets the all harvest years asynchronous.
        /// </summary>
        /// <param name="harvestYearsParameters">Harvest years parameters.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Return the respective harvest year.</returns>
        public async Task<Result<List<HarvestYear>>> GetHarvestYearsAsync(HarvestYearsParameters harvestYearsParameters,
                                                                           CancellationToken cancellationToken)
        {
            // On failure the validation errors become the result, and neither the strategy nor the
            // consent tool is touched.
            var validationResult = await _validator.ValidateAsync(harvestYearsParameters);
            if (!validationResult.IsValid)
            {
                return validationResult.ToErrors();
            }

            // This must come before ExecuteAsync, because the strategy reads these parameters only
            // from what Initialize stored.
            _getHarvestYearsStrategy.Initialize(harvestYearsParameters);

            // ContractCode must be GUID text. Guid.Parse throws FormatException otherwise, for
            // example on "abc", and ArgumentNullException on null.
            var queryParameters = new ConsentToolsQueryParameters
            {
                DomainId = harvestYearsParameters.DomainId,
                AuthenticatedUserId = harvestYearsParameters.AuthenticatedUserId,
                ContractId = Guid.Parse(harvestYearsParameters.ContractCode),
                Concept = harvestYearsParameters.Concept,
                ActionToRealize = harvestYearsParameters.ActionToRealize
            };

            var harvestYearListResult = await _consentTool.ExecuteAsync(
                queryParameters,
                _getHarvestYearsStrategy,
                cancellationToken
                );

            return harvestYearListResult;
        }
    }
}
