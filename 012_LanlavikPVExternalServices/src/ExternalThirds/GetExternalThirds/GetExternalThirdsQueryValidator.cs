/*
 * Validates the list query by combining the shared contract-code and pagination validators with
 * rules for Sort and DomainId. Each failing rule reports its own error from
 * GetExternalThirdsErrors.
 */
using Lanlavik.PV.ExternalServices.Common;
using FluentValidation;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.ExternalThirds.GetExternalThirds;

internal sealed class GetExternalThirdsQueryValidator : AbstractValidator<GetExternalThirdsQuery>
{
    public GetExternalThirdsQueryValidator(
        IValidator<IHaveContractCode> contractCodeValidator,
        IValidator<IPaginationRequest> paginationValidator)
    {
        // Continue keeps evaluating every rule after a failure, so a single query can report
        // several errors at once.
        ClassLevelCascadeMode = CascadeMode.Continue;

        Include(contractCodeValidator);
        Include(paginationValidator);

        this.RuleFor(x => x.Sort)
            .Sort(allowEmptyString: true, maxDepth: 50, maxWidth: 50)
            .WithResultError(GetExternalThirdsErrors.InvalidSort());

        this.RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(GetExternalThirdsErrors.InvalidDomainId());
    }
}
