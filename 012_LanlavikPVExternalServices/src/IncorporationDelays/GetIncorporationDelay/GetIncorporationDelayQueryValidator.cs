/*
 * Checks a single incorporation-delay query: it applies the shared contract-code rules, requires a
 * non-empty delay id and user id, and requires a positive domain id.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelay;

public class GetIncorporationDelayQueryValidator : AbstractValidator<GetIncorporationDelayQuery>
{
	public GetIncorporationDelayQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
	{
		// Continue keeps evaluating after a failure, so DomainId 0 with an empty UserId reports
		// both errors.
		ClassLevelCascadeMode = CascadeMode.Continue;

		Include(contractCodeValidator);

		RuleFor(x => x.IncorporationDelayId)
			.NotEmpty()
			.WithResultError(Error.Validation("IncorporationDelayId", "Required"));

		RuleFor(x => x.DomainId)
			.GreaterThan(0)
			.WithResultError(Error.Validation("DomainId", "Required"));

		RuleFor(x => x.UserId)
			.NotEmpty()
			.WithResultError(Error.Validation("UserId", "Required"));
	}
}
