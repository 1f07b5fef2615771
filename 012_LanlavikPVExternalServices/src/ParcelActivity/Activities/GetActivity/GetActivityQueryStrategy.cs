/*
 * Loads one activity for the consent tool. Initialize stores the query, its activity id and the
 * parsed contract code. Execute rejects calls the consent rules disallow, then chooses a lookup by
 * loading level: contract-code consent reads the activity directly by id, while field-level
 * consent searches activities limited to the consented fields. Execute throws if Initialize was
 * not called or if the loading level is any other value.
 */
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity.Abstractions;
using Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivityShared;
using Lanlavik.PV.ExternalServices.Strategies;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.ParcelActivity.Activities.GetActivity
{
    internal sealed class GetActivityQueryStrategy(
        IGetInternalActivityAdapter getInternalActivityAdapter,
        IGetInternalActivitiesAdapter getInternalActivitiesAdapter
    ) : IGetActivityQueryStrategy
    {
        private readonly IGetInternalActivityAdapter _getInternalActivityAdapter = getInternalActivityAdapter;
        private readonly IGetInternalActivitiesAdapter _getInternalActivitiesAdapter = getInternalActivitiesAdapter;
        private GetActivityQuery? _query;
        private Guid _activityId;

        public Concept Concept => Concept.Activities;

        public Guid ContractId { get; private set; }

        public ActionStrategy ActionToRealize => ActionStrategy.Read;

        public IObjectParameter ObjectParameter => _query!;

        public void Initialize(GetActivityQuery query)
        {
            ArgumentNullException.ThrowIfNull(query);
            _query = query;
            _activityId = query.ActivityId;
            // Guid.Parse throws if ContractCode is not a GUID; by then _query and _activityId are
            // already set.
            ContractId = Guid.Parse(query.ContractCode);
        }

        public async Task<Result<GetActivityResponse>> Execute(StrategyFilter filter, CancellationToken cancellationToken = default)
        {
            if (_query is null)
            {
                throw new InvalidOperationException("Strategy not initialized. Call Initialize first.");
            }

            // A disallowed consent returns Forbidden before either adapter is used.
            if (!ActivitiesConsentRules.IsAllowedConsent(filter))
            {
                return Error.Forbidden("Consent.FieldIds.Forbidden", "No FieldIds is allowed.");
            }

            return filter.FilterLoadingLevel switch
            {
                LoadingLevel.FieldIds => await GetActivityWithConsentedFieldIdsAsync(new HashSet<Guid>(filter.FieldIds), cancellationToken),
                LoadingLevel.ContractCode => await _getInternalActivityAdapter.GetActivityByIdAsync(_query.ActivityId, cancellationToken),
                _ => throw new InvalidOperationException($"Loading level {filter.FilterLoadingLevel} is not allowed for this operation."),
            };
        }

        private async Task<Result<GetActivityResponse>> GetActivityWithConsentedFieldIdsAsync(IReadOnlySet<Guid> fieldIds, CancellationToken cancellationToken)
        {
            // The search asks for the single requested activity within the consented fields, one
            // row on page one. An activity outside those fields therefore comes back as NotFound,
            // not Forbidden.
            var apiQuery = new GetInternalActivitiesQuery
            {
                AuthenticatedUserId = Guid.Empty,
                ActivityIds = [_activityId],
                FieldIds = fieldIds,
                Page = 1,
                Limit = 1,
            };

            var activitiesResult = await _getInternalActivitiesAdapter.GetActivitiesAsync(apiQuery, cancellationToken);
            if (activitiesResult.IsError)
            {
                return activitiesResult.Errors;
            }

            // The id is checked again on the returned row, so a row for a different activity also
            // counts as not found.
            var activity = activitiesResult.Value.Results.FirstOrDefault(a => a.Id == _activityId);
            return activity is null
                ? Error.NotFound("ACTIVITY_NOT_FOUND", "The requested activity does not exist.")
                : activity;
        }
    }
}
