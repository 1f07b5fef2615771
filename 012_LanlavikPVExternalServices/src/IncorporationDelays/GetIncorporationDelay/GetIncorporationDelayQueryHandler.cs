/*
 * Answers a single incorporation-delay lookup by validating the query, priming the injected
 * strategy with it, then handing a consent parameter set and the strategy to the consent tool and
 * returning its result unchanged. An invalid query returns its validation errors before the
 * strategy is touched.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelay;

internal sealed class GetIncorporationDelayQueryHandler(
	IConsentTool<GetIncorporationDelayResponse> consentTools, 
	IGetIncorporationDelayStrategy strategy, 
	IValidator<GetIncorporationDelayQuery> validator
) : IQueryHandler<GetIncorporationDelayQuery, GetIncorporationDelayResponse>
{
	public async Task<Result<GetIncorporationDelayResponse>> HandleAsync(
			GetIncorporationDelayQuery query,
			CancellationToken cancellationToken
	)
	{
		var validationResult = await validator.ValidateAsync(query, cancellationToken);

		//Pour plus de detail => https://docs.fluentvalidation.net/en/latest/advanced.html#injecting-services-into-validators
		if (!validationResult.IsValid)
			return validationResult.ToErrors();

		// This must run before the parameters are built below, because ContractId is only set
		// inside Initialize; reading it earlier would give an empty Guid.
		strategy.Initialize(query);

		var consentToolsParameters = new ConsentToolsQueryParameters
		{
			AuthenticatedUserId = query.UserId,
			DomainId = query.DomainId,
			ActionToRealize = strategy.ActionToRealize,
			Concept = strategy.Concept,
			ContractId = strategy.ContractId
		};

		Result<GetIncorporationDelayResponse> result = await consentTools.ExecuteAsync(consentToolsParameters, strategy, cancellationToken);

		return result;
	}
}
