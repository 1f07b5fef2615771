using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;

namespace Lanlavik.PV.ExternalServices.Consent
{
    /// <summary>
    /// Service for managing consent strategies.
    /// </summary>
    public class ConsentStrategyService : IConsentStrategyService
    {
        /// <summary>
        /// Set once in the constructor and never null after construction.
        /// </summary>
        private readonly IConsentStrategyRepository _consentStrategyRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsentStrategyService"/> class.
        /// </summary>
        /// <param name="consentStrategyRepository">The repository for consent strategies.</param>
        public ConsentStrategyService(IConsentStrategyRepository consentStrategyRepository)
        {
            // Fails fast at construction so a missing repository does not surface as a null
            // reference on the first query.
            _consentStrategyRepository = consentStrategyRepository ?? throw new ArgumentNullException(nameof(consentStrategyRepository));
        }

        /// <summary>
        /// Gets consent strategies based on the specified concept and action to realize.
        /// </summary>
        /// <param name="concept">The concept to filter by.</param>
        /// <param name="actionToRealize">The action to realize to filter by.</param>
        /// <param name="paginationParameter">The pagination parameters.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains the paginated consent strategies.</returns>
        public async Task<Result<IPaginationOffset<ConsentStrategy>>> GetConsentStrategiesAsync(Concept concept, ActionStrategy actionToRealize, PaginationParameter paginationParameter, CancellationToken cancellationToken = default)
        {
            // Build the filter predicate
            System.Linq.Expressions.Expression<Func<ConsentStrategyEntity, bool>> predicate = consentStrategyEntity =>
                consentStrategyEntity.APIsedConceptId == (int)concept &&
                consentStrategyEntity.APIActionId == (short)actionToRealize;

            // Fetch paginated entities
            IPaginationOffset<ConsentStrategyEntity> consentStrategyEntityResult = await _consentStrategyRepository
                .GetAllWithOffsetPaginationAsync(
                    paginationParameter,
                    predicate,
                    cancellationToken: cancellationToken
                );

            // Each entity page is converted to the business ConsentStrategy model. The pagination
            // shape is kept and only the items change.
            return Result.Success(consentStrategyEntityResult.Map(ConsentStrategyConverter.ToConsentStrategy));
        }
    }
}
