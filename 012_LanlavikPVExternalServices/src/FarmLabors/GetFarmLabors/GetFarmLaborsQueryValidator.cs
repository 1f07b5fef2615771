/*
 * Validates a farm-labor query by reusing the shared contract-code and pagination validators and
 * adding checks that DomainId is positive and UserId is set.
 */
using FluentValidation;
using Lanlavik.PV.ExternalServices.Common;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ExternalServices.FarmLabors.GetFarmLabors;

/// <summary>
/// Represents a validator for <see cref="GetFarmLaborsQuery"/>.
/// </summary>
public class GetFarmLaborsQueryValidator : AbstractValidator<GetFarmLaborsQuery>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GetFarmLaborsQueryValidator"/> class.
    /// </summary>
    public GetFarmLaborsQueryValidator(
        IValidator<IHaveContractCode> contractCodeValidator,
        IValidator<IPaginationRequest> paginationValidator)
    {
        // Continue keeps evaluating later rules after one fails, so a query with DomainId 0 and an
        // empty UserId reports both errors.
        this.ClassLevelCascadeMode = CascadeMode.Continue;
        this.Include(contractCodeValidator);
        this.Include(paginationValidator);

        // Zero or negative ids fail this rule.
        this.RuleFor(x => x.DomainId)
            .GreaterThan(0)
            .WithResultError(Error.Validation("DomainId", "Required"));

        this.RuleFor(x => x.UserId)
            .NotEmpty()
            .WithResultError(Error.Validation("UserId", "Required"));
    }
}
