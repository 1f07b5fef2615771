/*
 * Loads one other supply for the consent tool. Initialize stores the query and parses its contract
 * code into ContractId; Concept, ActionToRealize and ObjectParameter then describe a read of other
 * supplies. Execute checks domain consent, builds an adapter filter that the consented farm groups
 * may narrow, and maps the first returned row to a response. Execute throws if Initialize was not
 * called first.
 */
using Lanlavik.PV.ExternalServices.OtherSupplies.Abstractions;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.OtherSupplies.GetOtherSupply
{
    internal class GetOtherSupplyStrategy : IGetOtherSupplyStrategy
    {
        private const Concept _concept = Concept.OtherSupplies;
        private readonly IInternalOtherSuppliesAdapter getOtherSuppliesAdapter;
        /// <summary>
        /// Null until Initialize runs; ObjectParameter suppresses the null check, so reading it
        /// earlier yields null.
        /// </summary>
        private GetOtherSupplyQuery? _query;

        public GetOtherSupplyStrategy(IInternalOtherSuppliesAdapter apiOtherSuppliesAdapter)
        {
            getOtherSuppliesAdapter = apiOtherSuppliesAdapter;
        }

        public void Initialize(GetOtherSupplyQuery query)
        {
            _query = query ?? throw new ArgumentNullException(nameof(query));
            // If the contract code is not a valid GUID, Guid.Parse throws after _query is already
            // set, and ContractId keeps its previous value.
            ContractId = Guid.Parse(query.ContractCode);
        }

        public Guid ContractId { get; private set; }

        public Concept Concept => _concept;

        public ActionStrategy ActionToRealize => ActionStrategy.Read;

        public IObjectParameter ObjectParameter => _query!;

        /// <summary>
        /// Queries the other supplies adapter for the requested Other Supply.
        /// </summary>
        public async Task<Result<GetOtherSupplyResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
        {
            if (_query is null)
            {
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
            }

            // A forbidden domain is rejected before any adapter call is made.
            if (DomainConsentRules.IsForbiddenConsent(filter, _query.DomainId))
            {
                return Error.Forbidden("Consent.DomainId.Forbidden", "The DomainId is not allowed.");
            }

            // By default both domain and farm-group attachment are at contract-code level, and
            // VisibleOrNot also returns hidden supplies.
            var apiFilter = new OtherSuppliesFilters
            {
                OtherSupplyId = _query.OtherSupplyId,
                DomainId = _query.DomainId,
                DomainAttachmentLevel = LoadingLevel.ContractCode,
                FarmGroupAttachmentLevel = LoadingLevel.ContractCode,
                Visibility = VisibilityFilter.VisibleOrNot,
            };

            // Only farm-group-level consent changes the filter; any other loading level keeps the
            // contract-code attachment set above.
            if (filter.FilterLoadingLevel == LoadingLevel.FarmGroups)
            {
                // With no consented farm groups, the filter gets an empty list and attachment
                // None; with two groups, both ids are copied and attachment becomes FarmGroups.
                if (filter.FarmGroupIds is null || !filter.FarmGroupIds.Any())
                {
                    apiFilter.FarmGroupIds = [];
                    apiFilter.FarmGroupAttachmentLevel = LoadingLevel.None;
                }
                else
                {
                    apiFilter.FarmGroupIds = [.. filter.FarmGroupIds];
                    apiFilter.FarmGroupAttachmentLevel = LoadingLevel.FarmGroups;
                }
            }

            var pagedResult = await getOtherSuppliesAdapter.GetOtherSuppliesAsync(apiFilter, cancellationToken);
            if (!pagedResult.IsSuccess)
            {
                return pagedResult.Errors;
            }

            // Only the first row is used; an empty page becomes NotFound with the requested id in
            // the message.
            var result = pagedResult.Value.Results.FirstOrDefault();
            if (result is null)
            {
                return Error.NotFound("OtherSupply.NotFound", $"Other Supply with ID '{apiFilter.OtherSupplyId}' not found.");
            }

            var response = new GetOtherSupplyResponse
            {
                Id = result.Id,
                Name = result.Name,
                FarmGroupId = result.FarmGroupId,
                ReferentialId = result.ReferentialId,
                ReferentialName = result.ReferentialName,
                UnitId = result.UnitId,
                IsVisible = result.IsVisible,
            };

            return Result.Success(response);
        }
    }
}
