/*
 * Answers an incorporation-delays list query the same way as the single lookup: validate,
 * initialize the injected strategy, then pass a consent parameter set and the strategy to the
 * consent tool and return its result unchanged. An invalid query returns its validation errors
 * before the strategy is initialized.
 */
using Lanlavik.PV.ExternalServices.ConsentTool;
using Lanlavik.PV.ExternalServices.IncorporationDelays.Abstractions;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using FluentValidation;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;

internal sealed class GetIncorporationDelaysQueryHandler(
	IConsentTool<IReadOnlyList<GetIncorporationDelayResponse>> consentTools,
	IGetIncorporationDelaysStrategy strategy,
	IValidator<GetIncorporationDelaysQuery> validator
) : IQueryHandler<GetIncorporationDelaysQuery, IReadOnlyList<GetIncorporationDelayResponse>>
{

	public async Task<Result<IReadOnlyList<GetIncorporationDelayResponse>>> HandleAsync(
			GetIncorporationDelaysQuery query, 
			CancellationToken cancellationToken
	)
	{
		var validationResult = await validator.ValidateAsync(query, cancellationToken);

		//Pour plus de detail => https://docs.fluentvalidation.net/en/latest/advanced.html#injecting-services-into-validators
		if (!validationResult.IsValid)
			return validationResult.ToErrors();

		// Initialize has to come first, since it parses the contract code into the ContractId that
		// is copied into the consent parameters below.
		strategy.Initialize(query);

		var consentToolsParameters = new ConsentToolsQueryParameters
		{
			AuthenticatedUserId = query.UserId,
			DomainId = query.DomainId,
			ActionToRealize = strategy.ActionToRealize,
			Concept = strategy.Concept,
			ContractId = strategy.ContractId
		};

		Result<IReadOnlyList<GetIncorporationDelayResponse>> result = await consentTools.ExecuteAsync(consentToolsParameters, strategy, cancellationToken);

		return result;
	}

}
