/*
 * Checks a list query with the shared contract-code rules, a positive domain id and a non-empty
 * user id; unlike the single lookup, there is no delay id to require.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.IncorporationDelays.GetIncorporationDelays;

public class GetIncorporationDelaysQueryValidator : AbstractValidator<GetIncorporationDelaysQuery>
{
	public GetIncorporationDelaysQueryValidator(IValidator<IHaveContractCode> contractCodeValidator)
	{
		ClassLevelCascadeMode = CascadeMode.Continue;

		Include(contractCodeValidator);

		RuleFor(x => x.DomainId)
			.GreaterThan(0)
			.WithResultError(Error.Validation("DomainId", "Required"));

		RuleFor(x => x.UserId)
			.NotEmpty()
			.WithResultError(Error.Validation("UserId", "Required"));
	}
}
